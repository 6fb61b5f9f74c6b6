/*
 * Describes one member-movement record as sent or received in JSON, with camelCase keys set by
 * JsonPropertyName. It holds the movement itself (type and date), membership details for the
 * member and a second set of member fields whose names start with "member". No property is
 * required. Strings carrying MaxLength are checked only when DataAnnotations validation is run. A
 * key missing from the payload leaves that property null.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// Every property is nullable, so a missing key or a null value gives null rather than 0 or
/// DateTime.MinValue. Callers must check for null before using any field.
/// </summary>
public class SqlServerMemberMovementView
{
    [JsonPropertyName("memberMovementId")]
    public int? MemberMovementId { get; set; }

    [JsonPropertyName("memberId")]
    public int? MemberId { get; set; }

    /// <summary>
    /// MaxLength is only enforced when something validates the object. Assigning or deserializing a
    /// longer value does not fail here.
    /// </summary>
    [JsonPropertyName("movementType")]
    [MaxLength(20)]
    public string? MovementType { get; set; }

    [JsonPropertyName("email")]
    [MaxLength(255)]
    public string? Email { get; set; }

    [JsonPropertyName("firstName")]
    [MaxLength(255)]
    public string? FirstName { get; set; }

    [JsonPropertyName("lastName")]
    [MaxLength(255)]
    public string? LastName { get; set; }

    [JsonPropertyName("memberNumber")]
    [MaxLength(255)]
    public string? MemberNumber { get; set; }

    [JsonPropertyName("membership")]
    [MaxLength(255)]
    public string? Membership { get; set; }

    [JsonPropertyName("membershipStatus")]
    [MaxLength(255)]
    public string? MembershipStatus { get; set; }

    /// <summary>
    /// The start and end dates are separate nullable values, and nothing here checks that the start
    /// comes before the end.
    /// </summary>
    [JsonPropertyName("membershipStartDate")]
    public DateTime? MembershipStartDate { get; set; }

    [JsonPropertyName("membershipEndDate")]
    public DateTime? MembershipEndDate { get; set; }

    [JsonPropertyName("cellPhone")]
    [MaxLength(50)]
    public string? CellPhone { get; set; }

    [JsonPropertyName("idNumber")]
    [MaxLength(50)]
    public string? IdNumber { get; set; }

    [JsonPropertyName("gender")]
    [MaxLength(50)]
    public string? Gender { get; set; }

    [JsonPropertyName("race")]
    [MaxLength(50)]
    public string? Race { get; set; }

    [JsonPropertyName("regionClub")]
    [MaxLength(255)]
    public string? RegionClub { get; set; }

    [JsonPropertyName("dateOfBirth")]
    public DateTime? DateOfBirth { get; set; }

    [JsonPropertyName("movementDate")]
    public DateTime? MovementDate { get; set; }

    [JsonPropertyName("calendarSeasonId")]
    public int? CalendarSeasonId { get; set; }

    [JsonPropertyName("associationMemberV1Id")]
    public int? AssociationMemberV1Id { get; set; }

    [JsonPropertyName("federationMemberV1Id")]
    public int? FederationMemberV1Id { get; set; }

    /// <summary>
    /// The JSON keys of these two properties differ only by the "s" in "Members". A payload fills
    /// only the one whose key it uses exactly, so each needs its own mapping.
    /// </summary>
    [JsonPropertyName("affiliateMembersV1Id")]
    public int? AffiliateMembersV1Id { get; set; }

    [JsonPropertyName("affiliateMemberV1Id")]
    public int? AffiliateMemberV1Id { get; set; }

    /// <summary>
    /// These member fields carry no MaxLength, so they are never length-checked, unlike Email,
    /// FirstName and the other fields above.
    /// </summary>
    [JsonPropertyName("memberCode")]
    public string? MemberCode { get; set; }

    [JsonPropertyName("memberName")]
    public string? MemberName { get; set; }

    [JsonPropertyName("memberSurname")]
    public string? MemberSurname { get; set; }

    [JsonPropertyName("memberEmail")]
    public string? MemberEmail { get; set; }

    [JsonPropertyName("memberCellphone")]
    public string? MemberCellphone { get; set; }

    [JsonPropertyName("mrmberIdNumber")]
    public string? MrmberIdNumber { get; set; }

    /// <summary>
    /// Gender and race appear twice: as ids in these properties and as text in Gender and Race
    /// above. Nothing here keeps the two in step.
    /// </summary>
    [JsonPropertyName("memberGenderId")]
    public int? MemberGenderId { get; set; }

    [JsonPropertyName("memberRaceId")]
    public int? MemberRaceId { get; set; }

    [JsonPropertyName("registrationTypeId")]
    public int? RegistrationTypeId { get; set; }

    [JsonPropertyName("affiliateName")]
    public string? AffiliateName { get; set; }

    [JsonPropertyName("affiliateDescription")]
    public string? AffiliateDescription { get; set; }
}
