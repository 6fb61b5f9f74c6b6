/*
 * JSON shape of one member movement: its id, member and type, a snapshot of the member's profile,
 * the season and dates, ids of the member's association, federation and affiliate memberships, and
 * affiliate display fields. Every property is nullable, so a payload may omit any key. Names,
 * email, phone, ID number, gender and race each appear twice, once in the profile block and again
 * in the affiliate block, where gender and race are ids instead of text.
 */
namespace WelvaDor.Data.Models.Sqlite;

public class SqliteMemberMovement
{
    // Core movement metadata
    [System.Text.Json.Serialization.JsonPropertyName("memberMovementId")]
    public int? MemberMovementId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("memberId")]
    public int? MemberId { get; set; }

    /// <summary>
    /// Movement type is free text; nothing in this type limits its values.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("movementType")]
    public string? MovementType { get; set; }

    // Member projection
    [System.Text.Json.Serialization.JsonPropertyName("email")]
    public string? Email { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("firstName")]
    public string? FirstName { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("lastName")]
    public string? LastName { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("memberNumber")]
    public string? MemberNumber { get; set; }

    /// <summary>
    /// Membership and its status are held as text rather than ids.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("membership")]
    public string? Membership { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("membershipStatus")]
    public string? MembershipStatus { get; set; }

    /// <summary>
    /// Either membership date may be absent on its own.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("membershipStartDate")]
    public DateTime? MembershipStartDate { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("membershipEndDate")]
    public DateTime? MembershipEndDate { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("cellPhone")]
    public string? CellPhone { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("idNumber")]
    public string? IdNumber { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("gender")]
    public string? Gender { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("race")]
    public string? Race { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("regionClub")]
    public string? RegionClub { get; set; }

    // Season / DOB / movement date
    [System.Text.Json.Serialization.JsonPropertyName("dateOfBirth")]
    public DateTime? DateOfBirth { get; set; }

    /// <summary>
    /// Dates carry no time zone; System.Text.Json parses them from ISO 8601 strings.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("movementDate")]
    public DateTime? MovementDate { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("calendarSeasonId")]
    public int? CalendarSeasonId { get; set; }

    // Membership type links (via V1 member)
    [System.Text.Json.Serialization.JsonPropertyName("associationMemberV1Id")]
    public int? AssociationMemberV1Id { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("federationMemberV1Id")]
    public int? FederationMemberV1Id { get; set; }

    /// <summary>
    /// AffiliateMembersV1Id, with plural Members, and AffiliateMemberV1Id below are distinct
    /// properties with distinct JSON keys, and a payload can fill either or both.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("affiliateMembersV1Id")]
    public int? AffiliateMembersV1Id { get; set; }

    // Affiliate link + optional display fields
    [System.Text.Json.Serialization.JsonPropertyName("affiliateMemberV1Id")]
    public int? AffiliateMemberV1Id { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("memberCode")]
    public string? MemberCode { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("memberName")]
    public string? MemberName { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("memberSurname")]
    public string? MemberSurname { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("memberEmail")]
    public string? MemberEmail { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("memberCellphone")]
    public string? MemberCellphone { get; set; }

    /// <summary>
    /// The key and property share this spelling, so changing either one would stop payloads that
    /// use it from binding.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("mrmberIdNumber")]
    public string? MrmberIdNumber { get; set; }      // intentional to match SQL name

    /// <summary>
    /// Gender and race are ids here, while Gender and Race above are strings.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("memberGenderId")]
    public int? MemberGenderId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("memberRaceId")]
    public int? MemberRaceId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("registrationTypeId")]
    public int? RegistrationTypeId { get; set; }

    /// <summary>
    /// Display text for the affiliate, carried alongside its member link id.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("affiliateName")]
    public string? AffiliateName { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("affiliateDescription")]
    public string? AffiliateDescription { get; set; }
}
