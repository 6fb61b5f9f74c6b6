/*
 * Creates the SqliteAppChangesApplied table in the local SQLite database when it is absent, and
 * reads all its rows back through the shared generic CRUD service. The table must exist before the
 * read runs.
 */
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteAppChangesAppliedService : ISqliteAppChangesAppliedService
{
    private readonly SqliteDbContext _dbContext;
    private readonly SqliteCrudService<SqliteAppChangesApplied> _crudService;
    public SqliteAppChangesAppliedService(SqliteDbContext dbContext, SqliteCrudService<SqliteAppChangesApplied> crudService)
    {
        _dbContext = dbContext;
        _crudService = crudService;
    }

    public async Task EnsureSqliteAppChangesAppliedTableAsync()
    {
        // IF NOT EXISTS lets this run on every start without an error. A table that already exists
        // is left as it is, even if its columns differ from these.
        string ensureTableSql = @"
                 CREATE TABLE IF NOT EXISTS SqliteAppChangesApplied (
                    AppChangesAppliedId INTEGER NOT NULL,
                    WhatChanged TEXT NOT NULL,
                    WhenChanged TEXT NOT NULL,
                    TableAffected TEXT NOT NULL,
                    ByWhomMemberId INTEGER NOT NULL
                );";
        await _dbContext.Database.ExecuteSqlRawAsync(ensureTableSql);
    }

    public async Task<List<SqliteAppChangesApplied>> GetSqliteAppChangesAppliedsAsync()
    {
        return await _crudService.GetAllAsync();
    }
}
