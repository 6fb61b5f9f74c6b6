using WelvaDor.Models.DomainModels;

namespace WelvaDor.Data.Repositories;

/// <summary>
/// In the two list queries the token comes first, while every other method takes it last. In
/// GetWorkingCommitteeById the parameter named chapterId is the working committee id, and the
/// implementation sends it as id. The add and remove calls return the fallback false when
/// ProcessApiResult falls back. The list queries return empty sequences, not null, on a failed
/// status.
/// </summary>
public interface IFederationMemberWorkingCommitteeRepository
{
    #region Methods (6) 

    // Public Methods (6) 

    /// <summary>
    /// Performs AddMemberToWorkingCommittee operation.
    /// </summary>
    /// <param name="memberId">Specifies memberId.</param>
    /// <param name="committeeId">Specifies committeeId.</param>
    /// <returns>Returns Task<bool>.</returns>
    public Task<bool> AddMemberToWorkingCommittee(int memberId, int committeeId, CancellationToken ct);
    /// <summary>
    /// Performs GetAssignedWorkingCommitteesAsync operation.
    /// </summary>
    /// <param name="memberId">Specifies memberId.</param>
    /// <returns>Returns Task<IEnumerable<WorkingCommittee>>.</returns>
    public Task<IEnumerable<WorkingCommittee>> GetAssignedWorkingCommitteesAsync(CancellationToken ct, int memberId);
    /// <summary>
    /// Performs GetUnassignedWorkingCommitteesAsync operation.
    /// </summary>
    /// <returns>Returns Task<IEnumerable<WorkingCommittee>>.</returns>
    public Task<IEnumerable<WorkingCommittee>> GetUnassignedWorkingCommitteesAsync(CancellationToken ct, int memberId);
    /// <summary>
    /// Performs GetWorkingCommitteesByFederationId operation.
    /// </summary>
    /// <param name="federationId">Specifies federationId.</param>
    /// <returns>Returns Task<IEnumerable<WorkingCommittee>>.</returns>
    public Task<IEnumerable<WorkingCommittee>> GetWorkingCommitteesByFederationId(int federationId, CancellationToken ct);
    /// <summary>
    /// Performs GetWorkingCommitteeById operation.
    /// </summary>
    /// <param name="chapterId">Specifies chapterId.</param>
    /// <returns>Returns Task<WorkingCommittee>.</returns>
    public Task<WorkingCommittee?> GetWorkingCommitteeById(int chapterId, CancellationToken ct);
    /// <summary>
    /// Performs RemoveMemberFromWorkingCommittee operation.
    /// </summary>
    /// <param name="memberId">Specifies memberId.</param>
    /// <param name="committeeId">Specifies committeeId.</param>
    /// <returns>Returns Task<bool>.</returns>
    public Task<bool> RemoveMemberFromWorkingCommittee(int memberId, int committeeId, CancellationToken ct);
    #endregion Methods 
}
