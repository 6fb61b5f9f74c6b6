/*
 * A league with a name and a description, both defaulting to empty. Unlike the event rows,
 * SyncRequired starts false, so a newly created league is not flagged for sync until the flag is
 * set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelvaDor.Data.Interfaces;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteLeague : ISyncableEntity
{
    [Key]
    public int LeagueId { get; set; }
    public string LeagueName { get; set; } = string.Empty;
    public string LeagueDescription { get; set; } = string.Empty;

    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; } = false;
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }
}
