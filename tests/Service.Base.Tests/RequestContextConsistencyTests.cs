/*
 * Checks that ValidateAuthenticatedRequest accepts a SpaceGateIdentityContext whose header and
 * token values agree. It throws InvalidDataException when they conflict or are malformed.
 */
using System.IO;
using CYVITIX.Service.Base.Services.Context;

namespace CYVITIX.Service.Base.Tests;

public class RequestContextConsistencyTests
{
    /// <summary>
    /// The user header is upper case while the other user ids are lower case, and this still
    /// passes. Yet the tenant case below fails with "ACME", so the two comparisons treat case
    /// differently.
    /// </summary>
    private static SpaceGateIdentityContext Consistent() => new()
    {
        LoginUserIdHeader = "USER-1", UamUserId = "user-1", LoginUserId = "user-1",
        TenantCodeHeader = "acme", TenantCodeFromToken = "acme", TenantCode = "acme",
        ClientId = "web.app:1", ZitadelSubject = "user@acme.io"
    };

    [Fact]
    public void A_consistent_context_passes()
    {
        RequestContextConsistency.ValidateAuthenticatedRequest(Consistent());
        // Passes with no user fields at all. The failing "tenant token without user" case keeps
        // ClientId "web.app:1" and ZitadelSubject, so the user requirement depends on more than
        // the tenant token.
        RequestContextConsistency.ValidateAuthenticatedRequest(new SpaceGateIdentityContext
        {
            TenantCodeFromToken = "acme", TenantCode = "acme", ClientId = "sf-integration-acme"
        });
    }

    [Theory]
    [InlineData("tenant mismatch")]
    [InlineData("user mismatch")]
    [InlineData("user without tenant")]
    [InlineData("malformed tenant")]
    [InlineData("tenant token without user")]
    public void An_inconsistent_context_throws(string fault)
    {
        var context = Consistent();
        switch (fault)
        {
            case "tenant mismatch": context.TenantCodeHeader = "ACME"; break;
            case "user mismatch": context.LoginUserIdHeader = "user-2"; break;
            case "user without tenant":
                context = new SpaceGateIdentityContext { LoginUserIdHeader = "user-1", LoginUserId = "user-1" };
                break;
            // A dot in the tenant code is rejected even when all three tenant values agree.
            case "malformed tenant": context.TenantCodeHeader = context.TenantCodeFromToken = context.TenantCode = "ac.me"; break;
            case "tenant token without user": context.UamUserId = context.LoginUserIdHeader = context.LoginUserId = null; break;
        }

        // InvalidDataException comes from System.IO, hence that using.
        Assert.Throws<InvalidDataException>(() => RequestContextConsistency.ValidateAuthenticatedRequest(context));
    }
}
