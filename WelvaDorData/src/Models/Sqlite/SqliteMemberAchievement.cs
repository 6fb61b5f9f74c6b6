/*
 * An award given to a member within an affiliate league. The awarded date is stored as text, not
 * as a DateTime, so ordering or comparing dates depends on its string format.
 */
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

    public class SqliteMemberAchievement
    {
        [Key]
        public int MemberAchievementId { get; set; }
        
        public int MemberId { get; set; }
        
        public int AffiliateLeagueV1Id { get; set; }
        
        public string AwardedDate { get; set; } = string.Empty;

        public string AwardedDescription { get; set; } = string.Empty;
        
        public string AwardedBy { get; set; } = string.Empty;
    }
