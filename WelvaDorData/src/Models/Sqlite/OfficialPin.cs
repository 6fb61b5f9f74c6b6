/*
 * Maps the OfficialPins table, which holds one hashed pin per row for a member, with created and
 * modified times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Text.Json;

namespace WelvaDor.Data.Models.Sqlite;
[Table("OfficialPins")]
public class OfficialPin
{
    [Key]
    public int OfficialPinId { get; set; }

    [Required]
    public int MemberId { get; set; }

    [Required]
    [MaxLength(256)]
    public string PinHash { get; set; } = string.Empty;

    /// <summary>
    /// Set to the UTC time at which the object is built. ModifiedAt stays null until a caller sets
    /// it.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime? ModifiedAt { get; set; }
}
