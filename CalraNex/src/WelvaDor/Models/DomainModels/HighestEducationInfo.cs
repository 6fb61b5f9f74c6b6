/*
 * Education qualification entry read directly from the higher-education list endpoint, without an
 * API model.
 */
namespace WelvaDor.Models.DomainModels;

public class HighestEducationInfo : DomainModelBase
{
    #region Properties (2) 

    public int Id { get; set; }

    public string Qualification { get; set; } = string.Empty;

    #endregion Properties 
}
