/*
 * Stores a hashed one-time PIN for a member in the table named SqliteMemberOtps, with creation and
 * modification times and the two sync flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelvaDor.Data.Interfaces;

namespace WelvaDor.Data.Models.Sqlite
{
    [Table("SqliteMemberOtps")]
    public class SqliteMemberOtp : ISyncableEntity
    {
        [Key]
        public int SqliteMemberOtpId { get; set; }

        [Required]
        public int MemberId { get; set; }

        /// <summary>
        /// Required and limited to 256 characters, so the stored hash text must fit that length.
        /// </summary>
        [Required]
        [MaxLength(256)]
        public string HashedOtpPin { get; set; } = string.Empty;

        /// <summary>
        /// Set from UTC at construction, while ModifiedAt stays null until it is written.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        public DateTime? ModifiedAt { get; set; }
        
        [Column("SyncRequired")]
        public bool? SyncRequired { get; set; }

        [Column("IsSyncToSqlServerSuccess")]
        public bool? IsSyncToSqlServerSuccess { get; set; }
    }
}
