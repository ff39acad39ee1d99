/*
 * Options type for the API key authentication scheme, adding nothing beyond the base scheme
 * options.
 */
using Microsoft.AspNetCore.Authentication;

namespace CYVITIX.Service.Base.Services.Schema;

public class ApiKeyAuthenticationOptions : AuthenticationSchemeOptions
{
}
