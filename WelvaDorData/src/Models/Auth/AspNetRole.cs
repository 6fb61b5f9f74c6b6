/*
 * Identity role row keyed by its string Id. UserRoles starts as an empty list, so a new role never
 * has a null collection.
 */
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Auth
{
    public class AspNetRole
    {
        [Key]
        public string Id { get; set; } = null!;
        public string Name { get; set; } = null!;
        public string? NormalizedName { get; set; }
        public string? ConcurrencyStamp { get; set; }
        public ICollection<AspNetUserRole> UserRoles { get; set; } = new List<AspNetUserRole>();
    }
}
