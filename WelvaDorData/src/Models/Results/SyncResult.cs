/*
 * Immutable insert, update and delete counts; Empty is one shared all-zero instance.
 */
namespace WelvaDor.Data.Models.Results;

public sealed class SyncResult
{
    public int Inserted { get; init; }
    public int Updated { get; init; }
    public int Deleted { get; init; }

    public static SyncResult Empty { get; } = new();
}
