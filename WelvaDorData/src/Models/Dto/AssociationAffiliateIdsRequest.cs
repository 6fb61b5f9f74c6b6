/*
 * Request body carrying affiliate ids; starts empty rather than null.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelvaDor.Data.Models.Dto;

public sealed class AssociationAffiliateIdsRequest
{
    public IEnumerable<int> AssociationFederationAffiliateIds { get; set; } = Enumerable.Empty<int>();
}
