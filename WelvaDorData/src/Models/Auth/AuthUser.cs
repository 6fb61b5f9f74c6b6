/*
 * Immutable snapshot of a signed-in user and their token, with every value fixed in the
 * constructor. Nothing is validated, so null arguments are stored as given. The roles list is kept
 * by reference and not copied.
 */
namespace WelvaDor.Data.Models.Auth
{
    public class AuthUser
    {
        public string Id { get; }
        public string UserName { get; }
        public string Token { get; }
        public IReadOnlyList<string> Roles { get; }
        public string Email { get; }
        public DateTime TokenExpiry { get; }

        public AuthUser(
            string id,
            string userName,
            string token,
            IReadOnlyList<string> roles,
            string email,
            DateTime tokenExpiry)
        {
            Id = id;
            UserName = userName;
            Token = token;
            Roles = roles;
            Email = email;
            TokenExpiry = tokenExpiry;
        }
    }
}
