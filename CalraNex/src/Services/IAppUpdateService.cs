/*
 * Update-check contract, with an overload that takes a silent flag.
 */
using System.Threading.Tasks;

namespace CalraNex.Services;

public interface IAppUpdateService
{
    Task CheckForUpdatesAsync();
    Task CheckForUpdatesAsync(bool silent);
}
