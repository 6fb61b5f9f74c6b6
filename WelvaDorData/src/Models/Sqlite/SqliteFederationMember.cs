/*
 * Links an association member to a federation for one calendar season over a from–to date range,
 * with an active flag and the member's code, which defaults to an empty string rather than null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteFederationMember
{
    [Key]
    public int FederationMemberV1Id { get; set; }

    public int AssociationMemberV1Id { get; set; }

    public int AssociationFederationId { get; set; }

    public DateTime FederationMemberDateFrom { get; set; }

    public DateTime FederationMemberDateTo { get; set; }

    public int CalendarSeasonId { get; set; }

    public bool IsActive { get; set; }

    public string AssociationMemberCode { get; set; } = string.Empty;
}
