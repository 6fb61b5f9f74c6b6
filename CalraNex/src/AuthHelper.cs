/*
 * Reads role claims from a JWT's payload without checking its signature or lifetime; one method
 * returns the first role found, and the other collects every role value.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace CalraNex;

public static class AuthHelper
{
    public static string GetUserRole(string jwtToken)
    {
        var handler = new JwtSecurityTokenHandler();
        var token = handler.ReadJwtToken(jwtToken);

        // Only the short "role" and "roles" types match here, unlike GetUserRoles, which also
        // accepts the long .NET role type; the result is null when none matches.
        var roleClaim = token.Claims.FirstOrDefault(c => c.Type == "role" || c.Type == "roles");
        return roleClaim?.Value;
    }

    public static List<string> GetUserRoles(string jwtToken)
    {
        // Blank input returns an empty list rather than reaching ReadJwtToken, which throws on it.
        if (string.IsNullOrWhiteSpace(jwtToken))
            return new List<string>();

        var handler = new JwtSecurityTokenHandler();
        var token = handler.ReadJwtToken(jwtToken);

        return token.Claims
            .Where(c =>
                c.Type == "role" || // Try for generic claims
                c.Type == "roles" || // Some JWTs use this
                c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role") // Classic .NET claim type
            .Select(c => c.Value)
            .ToList();
    }
}
