/*
 * Identity user row with the standard ASP.NET Identity columns plus first name, last name and an
 * association member code. The MaxLength attributes cap column sizes, 450 for the key and 256 for
 * name and email fields.
 */
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Auth
{
    public class AspNetUser
    {
        /// <summary>
        /// The Id defaults to an empty string, not a generated value, so callers must assign a real
        /// key before saving.
        /// </summary>
        [Key]
        [MaxLength(450)]
        public string Id { get; set; } = string.Empty;

        [MaxLength(256)]
        public string? UserName { get; set; }

        [MaxLength(256)]
        public string? NormalizedUserName { get; set; }

        [MaxLength(256)]
        public string? Email { get; set; }

        [MaxLength(256)]
        public string? NormalizedEmail { get; set; }

        public bool EmailConfirmed { get; set; }

        public string? PasswordHash { get; set; }

        public string? SecurityStamp { get; set; }

        public string? ConcurrencyStamp { get; set; }

        public string? PhoneNumber { get; set; }

        public bool PhoneNumberConfirmed { get; set; }

        public bool TwoFactorEnabled { get; set; }

        public DateTimeOffset? LockoutEnd { get; set; }

        public bool LockoutEnabled { get; set; }

        public int AccessFailedCount { get; set; }

        /// <summary>
        /// These profile fields default to empty strings, so they are never null on a new instance.
        /// </summary>
        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public string AssociationMemberCode { get; set; } = string.Empty;
    }
}
