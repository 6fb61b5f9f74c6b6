/*
 * Declares one parameterless async read that returns a collection of SqlServerMemberMovementView
 * records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerMemberMovementService
    {
        Task<IEnumerable<SqlServerMemberMovementView>> GetSqlServerMemberMovementsFromApiAsync();
    }
}
