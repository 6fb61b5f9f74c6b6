namespace WelvaDor.Models.APIModels;

public class MemberWorkingCommittee
{
    #region Properties (12) 

    public int? Id { get; set; }

    public int FederationId { get; set; }

    /// <summary>
    /// String properties start empty, so a field absent from the JSON stays empty rather than null.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public DateOnly FromDate { get; set; }

    public DateOnly? ToDate { get; set; }

    public int? TermsInMonths { get; set; }

    public string ContactNumber { get; set; } = string.Empty;

    public int? HighestEducationId { get; set; }

    public string? StateId { get; set; }

    public string PanNumber { get; set; } = string.Empty;

    public string AadhaarNumber { get; set; } = string.Empty;

    public string DesignationOrPost { get; set; } = string.Empty;

    #endregion Properties 
}
