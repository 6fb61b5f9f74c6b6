/*
 * Record of user data. Its equality compares the Roles list by reference, not by content.
 */
using System.Collections.Generic;

namespace WelvaDor.Data.Models.Dto
{
    public sealed record UserDto(
    string UserId,
    string Username,
    string Token,
    IReadOnlyList<string> Roles,
    string Email
);
}
