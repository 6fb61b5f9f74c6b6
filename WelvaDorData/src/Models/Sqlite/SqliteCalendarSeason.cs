/*
 * Calendar season row in the SqliteCalendarSeason table: name, description, a current flag and a
 * year-like integer.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite
{
    [Table("SqliteCalendarSeason")]
    public class SqliteCalendarSeason
    {
        [Key]
        public int CalendarSeasonId { get; set; }

        public string Name { get; set; }

        [Column("Description")]
        public string Description { get; set; }

        /// <summary>
        /// The column is lower-case isCurrent while the property is IsCurrent; keep the Column
        /// attribute when renaming.
        /// </summary>
        [Column("isCurrent")]
        public bool IsCurrent { get; set; }

        [Column("ccyy")]
        public int Ccyy { get; set; }
    }
}
