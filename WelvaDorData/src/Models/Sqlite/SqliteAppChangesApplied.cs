/*
 * Maps SqliteAppChangesApplied as a log of app changes. Each row records who made a change, what
 * changed, when it changed and which table was affected, with the key generated by the database.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelvaDor.Data.Interfaces;

namespace WelvaDor.Data.Models.Sqlite;

[Table("SqliteAppChangesApplied")]
public class SqliteAppChangesApplied
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int AppChangesAppliedId { get; set; }

    public int ByWhomMemberId { get; set; }

    public string WhatChanged { get; set; } = string.Empty;

    /// <summary>
    /// The time is free text. This class enforces no format, so callers must use one form
    /// consistently if rows are to be sorted by it.
    /// </summary>
    public string WhenChanged { get; set; } = string.Empty;
    
    public string TableAffected { get; set; } = string.Empty;
}
