/*
 * Positional record returned after login. Its last property is named lowercase email.
 */
using System.Collections.Generic;

namespace WelvaDor.Data.Models.Auth
{
    public sealed record LoginResponse(
    string UserId,
    string Username,
    string Token,
    IReadOnlyList<string> Roles,
string email
);
}
