/*
 * Message carrying a provisioned member's ID, which may be null.
 */
namespace CalraNex.Messages;

public class MemberProvisionedMessage
{
    public int? MemberId { get; set; }
}
