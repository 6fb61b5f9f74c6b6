/*
 * Immutable positional record pairing an affiliate member's identity and contact details with the
 * affiliate's name, description and season.
 */
namespace WelvaDor.Data.Models.Dto;

public sealed record AffiliateMemberDto(
    int AffiliateMemberV1Id,
    string? MemberName,
    string? MemberSurname,
    string? Email,
    bool? IsActive,
    int? AssociationFederationAffiliateId,
    string? AffiliateName,
    string? AffiliateDescription,
    int? CalendarSeasonId
);
