/*
 * Declares one parameterless async operation that ensures the SqliteAppChangesApplied table is in
 * place.
 */
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteAppChangesAppliedService
    {
        Task EnsureSqliteAppChangesAppliedTableAsync();
    }
}
