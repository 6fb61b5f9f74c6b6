// Stand-in for the SQL Server that CalraNex reaches through Microsoft.Data.SqlClient and EF Core's SQL Server
// provider (login, register, role sync, federation-admin member jobs): a TDS listener on 127.0.0.1 over a SQLite file.
// Arguments: <port> <database file> [seed.sql ...]. A new database file gets WelvaDorData/Sql/schema.sql, then the seeds.
using CalraNex.Stubs.SqlServer;

using var server = TdsServer.Start(int.Parse(args[0]), args[1], args[2..]);
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}, database {Path.GetFullPath(args[1])}");
await Task.Delay(Timeout.Infinite);
