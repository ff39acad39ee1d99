/*
 * Adds JWT bearer authentication and authorization to the service collection, using the service
 * contract as the source of trust. A token is accepted only if it is signed with the contract's
 * security key, names the service itself as issuer and carries the shared services audience. It
 * must also have an expiry that has not passed, allowing five minutes of clock skew.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

using CYVITIX.Service.Base.Models.Discovery;

namespace CYVITIX.Service.Base.Services.Discovery.Authentication
{
    /// <summary>
    /// Service Authentication.
    /// </summary>
    public static class ServiceAuthentication
    {
        /// <summary>
        /// Authorization audience
        /// </summary>
        public static readonly string Audience = "CYVITIX.Services";

        /// <summary>
        /// Configures service authentication.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="serviceContract">The service contract.</param>
        public static IServiceCollection ConfigureAuthentication(this IServiceCollection services, IServiceContract serviceContract)
        {
            // Whoever issues tokens must sign them with these same UTF-8 bytes of the contract's
            // key, or signature validation fails.
            var securityKeyBytes = System.Text.Encoding.UTF8.GetBytes(serviceContract.SecurityKey);

            services.AddAuthorization();

            // Naming "Bearer" as the default scheme makes authorize checks that name no scheme use
            // these JWT rules.
            services.AddAuthentication("Bearer")
               .AddJwtBearer(options =>
               {
                   options.TokenValidationParameters = new()
                   {
                       ValidateIssuer = true,
                       ValidateAudience = true,
                       ValidateIssuerSigningKey = true,
                       ValidIssuer = serviceContract.ServiceName,
                       ValidAudience = Audience,
                       IssuerSigningKey = new SymmetricSecurityKey(securityKeyBytes),
                       ValidateLifetime = true,
                       RequireExpirationTime = true,
                       RequireSignedTokens = true,
                       ClockSkew = TimeSpan.FromMinutes(5)
                   };
               });

            // The same collection is returned so calls can be chained.
            return services;
        }
    }
}
