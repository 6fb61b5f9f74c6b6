namespace CalraNex.Models;

/// <summary>
/// The name and remarks confirmed by a signatory.
/// </summary>
public record SignOffResult(string Name, string Remarks);
