using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Contract for writing change-log entries.
    /// </summary>
    public interface ILogChangeService
    {
        /// <summary>
        /// Logging any changes like updating, adding, deleting, modifying pm the table and affected.
        /// </summary>
        Task LogChangeAsync(string whatChanged, string tableAffected, string byWhom);
    }
}
