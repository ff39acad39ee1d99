/*
 * Exposes anonymous ping and health-check endpoints for derived controllers. Each action sends a
 * request object supplied through the constructor to MediatR and passes the handler's result to
 * FormatResponse.
 */
#pragma warning disable CS1591
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CYVITIX.Service.Base.Extensions;
using CYVITIX.Service.Base.Models.Responses;

namespace CYVITIX.Service.Base.Controllers
{
    [AllowAnonymous]
    [NoDefaultHeaders]
    [Route("api/[controller]")]
    public abstract class HealthCheckController : ApiController
    {
        /// <summary>
        /// The request objects are injected once and kept in fields, so every call to an endpoint
        /// sends the same instance to its handler.
        /// </summary>
        private readonly IMediator _mediator;
        private readonly IRequest<PingResponse> _pingRequest;
        private readonly IRequest<HealthCheckResponse> _healthCheckRequest;

        public HealthCheckController(
            ILogger logger,
            IMediator mediator,
            IRequest<PingResponse> pingRequest,
            IRequest<HealthCheckResponse> healthCheckRequest)
            : base(logger)
        {
            _mediator = mediator;
            _pingRequest = pingRequest;
            _healthCheckRequest = healthCheckRequest;
        }

        /// <summary>
        /// Ping answers both GET and HEAD on api/{controller}/ping, so an override of this action
        /// serves both verbs.
        /// </summary>
        [HttpGet("ping")]
        [HttpHead("ping")]
        [ProducesResponseType(typeof(PingResponse), 200)]
        public virtual async Task<IActionResult> PingAsync()
        {
            var result = await _mediator.Send(_pingRequest).ConfigureAwait(false);
            return FormatResponse(result);
        }

        /// <summary>
        /// The health check is bound to the controller's base route itself, with no sub-path.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(HealthCheckResponse), 200)]
        public virtual async Task<IActionResult> HealthCheckAsync()
        {
            var result = await _mediator.Send(_healthCheckRequest).ConfigureAwait(false);
            return FormatResponse(result);
        }
    }
}
