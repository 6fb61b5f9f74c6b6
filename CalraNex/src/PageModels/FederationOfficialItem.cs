/*
 * Holds one official's display row, made up of identifiers, role flags, a numeric official type
 * and the member's name, email, code and affiliate.
 */
namespace CalraNex.PageModels
{
    public class FederationOfficialItem
    {
        public int FederationOfficialId { get; set; }
        public int FederationMemberV1Id { get; set; }
        public bool IsUmpire { get; set; }
        public bool IsTechTable { get; set; }
        public int OfficialTypeId { get; set; }
        /// <summary>
        /// Type 1 shows as "Umpire", 2 as "Tech Table", and any other value as "Official".
        /// </summary>
        public string OfficialTypeText => OfficialTypeId switch { 1 => "Umpire", 2 => "Tech Table", _ => "Official" };
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Surname { get; set; } = string.Empty;
        public string MemberEmail { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public string MemberCode { get; set; } = string.Empty;
        public string AffiliateName { get; set; } = string.Empty;
    }
}
