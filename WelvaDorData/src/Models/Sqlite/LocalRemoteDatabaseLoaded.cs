/*
 * Maps SqliteLocalRemoteDatabaseLoaded. Each row logs one local load of a remote database copy:
 * the remote load's id and time, the local time and a success value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Text.Json;

namespace WelvaDor.Data.Models.Sqlite;
[Table("SqliteLocalRemoteDatabaseLoaded")]
public class LocalRemoteDatabaseLoaded
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int LocalRemoteDatabaseLoadedId { get; set; }

    public int RemoteDatabaseLoadedId { get; set; }
    /// <summary>
    /// The remote time is stored as text and the local time as a long. These match the ISO 8601 and
    /// Unix-seconds forms that DateTimeSqliteHelper produces.
    /// </summary>
    public string? RemoteDatabaseLoadedDateTime { get; set; }
    public long? LocalRemoteDatabaseLoadedDateTime { get; set; }

    /// <summary>
    /// Success is stored as an int. The Range attribute limits it to 0 or 1 only when validation
    /// runs.
    /// </summary>
    [Required]
    [Range(0, 1, ErrorMessage = "Value must be 0 or 1.")]
    public int  LocalRemoteDatabaseLoadedSuccess { get; set; }
}
