/*
 * Empty type with only a parameterless constructor and no state.
 */
namespace WelvaDor.Data.Services.Sqlite
{
    public class SqlServerLocalDatabaseUpdate
    {
        public SqlServerLocalDatabaseUpdate()
        {
        }
    }
}
