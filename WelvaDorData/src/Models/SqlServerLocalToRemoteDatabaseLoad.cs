/*
 * Plain record of one local-to-remote database load, holding its success flag, two optional
 * timestamps and optional ids of related records.
 */
using System;

namespace WelvaDor.Data.Models;

public class SqlServerLocalToRemoteDatabaseLoad
{
    public int LocalToRemoteDatabaseLoadId { get; set; }
    public int? SqlServerDatabaseUpdatedId { get; set; }
    public bool LocalRemoteDatabaseLoadSuccess { get; set; }
    public DateTime? LocalRemoteDatabaseLoadDateTime { get; set; }
    public DateTime? RemoteDatabaseLoadDateTime { get; set; }
    public int? RemoteDatabaseLoadId { get; set; }
    public int? MemberId { get; set; }
}
