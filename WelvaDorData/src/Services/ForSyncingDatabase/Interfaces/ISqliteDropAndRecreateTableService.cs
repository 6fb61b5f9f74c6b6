/*
 * Declares generic async table operations. Each is constrained to a class type that has a public
 * parameterless constructor.
 */
namespace WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

public interface ISqliteDropAndRecreateTableService
{
    Task CreateTableAsync<T>() where T : class, new();
    Task DropAndRecreateTableAsync<T>() where T : class, new();
}
