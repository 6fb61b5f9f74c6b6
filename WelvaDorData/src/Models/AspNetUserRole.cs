/*
 * Join entity linking one user to one role, marking both identifiers with key attributes in column
 * order, with navigation properties to each side.
 */
using WelvaDor.Data.Models.Auth;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models
{
    public class AspNetUserRole
    {
        [Key]
        [Column(Order = 0)]
        public string UserId { get; set; } = default!;

        [Key]
        [Column(Order = 1)]
        public string RoleId { get; set; } = default!;

        public AspNetUser User { get; set; } = default!;
        public AspNetRole Role { get; set; } = default!;
    }
}
