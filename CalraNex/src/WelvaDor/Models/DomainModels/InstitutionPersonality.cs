/*
 * Personality record deserialized directly from the personalities endpoint, with its education,
 * state, federation and chapter links held as plain ids.
 */
namespace WelvaDor.Models.DomainModels;

public class InstitutionPersonality : DomainModelBase
{
    #region Properties (16) 

    public int Id { get; set; }

    public int HighestEducationId { get; set; }

    public string? StateId { get; set; }

    public int? FederationId { get; set; }

    public int? ChapterId { get; set; }

    /// <summary>
    /// Has no initializer, so it stays null if the JSON omits it.
    /// </summary>
    public string Name { get; set; }

    public string? GothraId { get; set; }

    public DateOnly? BirthDate { get; set; }

    /// <summary>
    /// Stored as sent; nothing here derives it from BirthDate.
    /// </summary>
    public int Age { get; set; }

    public string? PhoneNumber { get; set; }

    public string? Email { get; set; }

    public string? AadhaarNumber { get; set; }

    public string? PhoneNumber2 { get; set; }

    public string? FatherName { get; set; }

    public string? SpouseName { get; set; }

    public string? MotherName { get; set; }

    #endregion Properties 
}
