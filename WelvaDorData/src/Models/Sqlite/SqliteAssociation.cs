/*
 * Plain association record keyed by AssociationId; it has no Table attribute, so its table name
 * comes from mapping conventions.
 */
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite
{
    public class SqliteAssociation
    {
        [Key]
        public int AssociationId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
