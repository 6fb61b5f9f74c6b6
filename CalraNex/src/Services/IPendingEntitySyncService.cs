/*
 * Declares one parameterless asynchronous call that processes pending entity updates.
 */
namespace CalraNex.Services;

public interface IPendingEntitySyncService
{
    Task ProcessPendingUpdatesAsync();
}
