// Stand-in for SQL Server's query engine: rewrites the T-SQL that CalraNex and EF Core send into SQLite, runs it on
// the database file and hands back typed result sets, row counts and errors.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace CalraNex.Stubs.SqlServer;

sealed class TSqlRunner : IDisposable
{
    const RegexOptions I = RegexOptions.IgnoreCase;
    static readonly Regex Ignored = new(@"^(SET|CREATE\s+SCHEMA|PRINT)\b", I);
    static readonly Regex IfExists = new(@"^IF\s+(NOT\s+)?EXISTS\s*\(", I);
    static readonly Regex CastName = new(@"\bAS\s+(\w+)\s*(?:\([^()]*\))?\s*\)\s*(?:END)?\s*$", I);
    readonly SqliteConnection _db;

    public TSqlRunner(string connectionString)
    {
        _db = new SqliteConnection(connectionString);
        _db.Open();
    }

    public void Dispose() => _db.Dispose();

    /// <summary>Runs a script's statements in order; the first error throws.</summary>
    public void Script(string sql)
    {
        foreach (var statement in Split(sql))
            Execute(statement, null, null, 0);
    }

    /// <summary>Runs a batch, writing each statement's results and DONE (DONEINPROC inside sp_executesql); false after an error.</summary>
    public bool Batch(string sql, IReadOnlyDictionary<string, object?>? parameters, TdsWriter w, bool inProc)
    {
        try
        {
            foreach (var statement in Split(sql))
                Execute(statement, parameters, w, inProc ? 0xFF : 0xFD);
            return true;
        }
        catch (Exception e) when (e is SqliteException or FormatException or InvalidCastException or OverflowException)
        {
            w.Error(e is SqliteException { SqliteErrorCode: 19 } ? 2627 : 50000, e.Message);
            return false;
        }
    }

    void Execute(string statement, IReadOnlyDictionary<string, object?>? parameters, TdsWriter? w, int doneToken)
    {
        if (Ignored.IsMatch(statement))
            return;
        var ifExists = IfExists.Match(statement);
        if (ifExists.Success)
        {
            int close = CloseParen(statement, ifExists.Length - 1);
            using var test = Command("SELECT EXISTS(" + statement[ifExists.Length..close] + ")", parameters);
            if ((Convert.ToInt64(test.ExecuteScalar()) != 0) != ifExists.Groups[1].Success)
                Execute(statement[(close + 1)..].Trim(), parameters, w, doneToken);
            return;
        }
        using var cmd = Command(statement, parameters);
        using var reader = cmd.ExecuteReader();
        var verb = statement.Split((char[]?)null, 2)[0].ToUpperInvariant();
        int curCmd = verb switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        if (reader.FieldCount == 0)
        {
            w?.Done(doneToken, curCmd == 0 ? 0x01 : 0x11, curCmd, Math.Max(reader.RecordsAffected, 0));
            return;
        }
        var declared = Enumerable.Range(0, reader.FieldCount)
            .Select(i => (Name: reader.GetName(i), Type: CastName.Match(reader.GetName(i)) is { Success: true } m ? Map(m.Groups[1].Value) : Map(reader.GetDataTypeName(i))))
            .ToList();
        var rows = new List<object?[]>();
        while (reader.Read())
        {
            var values = new object?[reader.FieldCount];
            reader.GetValues(values!);
            for (int i = 0; i < values.Length; i++)
                if (values[i] is DBNull)
                    values[i] = null;
            rows.Add(values);
        }
        reader.Close();
        var columns = declared.Select((c, i) => (c.Name, Refine(c.Type, rows.Select(r => r[i]).Where(v => v != null).ToList()))).ToList();
        if (w == null)
            return;
        w.Columns(columns);
        foreach (var row in rows)
            w.Row(columns, row);
        w.Done(doneToken, 0x11, curCmd, curCmd == 0xC1 ? rows.Count : reader.RecordsAffected);
    }

    SqliteCommand Command(string statement, IReadOnlyDictionary<string, object?>? parameters)
    {
        var cmd = _db.CreateCommand();
        cmd.CommandText = Rewrite(statement);
        foreach (var (name, value) in parameters ?? new Dictionary<string, object?>())
            if (Regex.IsMatch(cmd.CommandText, Regex.Escape(name) + @"(?!\w)", I))
                cmd.Parameters.AddWithValue(name, value switch
                {
                    null => DBNull.Value,
                    Guid g => g.ToString().ToUpperInvariant(),
                    decimal m => (double)m,
                    TimeSpan t => t.ToString(),
                    _ => value,
                });
        return cmd;
    }

    static Col Map(string declared) => declared.ToUpperInvariant() switch
    {
        "INT" or "SMALLINT" or "TINYINT" => Col.Int,
        "BIGINT" => Col.BigInt,
        "BIT" => Col.Bit,
        "FLOAT" or "DECIMAL" or "NUMERIC" or "MONEY" => Col.Float,
        "DATETIME" or "SMALLDATETIME" => Col.DateTime,
        "DATETIME2" or "DATE" => Col.DateTime2,
        "DATETIMEOFFSET" => Col.Dto,
        "UNIQUEIDENTIFIER" => Col.Guid,
        "NVARCHAR" or "VARCHAR" or "NCHAR" or "CHAR" or "NTEXT" => Col.NVarChar,
        "VARBINARY" or "BINARY" or "IMAGE" => Col.VarBinary,
        _ => Col.Infer, // INTEGER, REAL, TEXT, BLOB and untyped expressions: from the values
    };

    static Col Refine(Col type, List<object?> values)
    {
        if (type == Col.Infer)
            type = values.FirstOrDefault() switch
            {
                long => values.All(v => v is long l && l is >= int.MinValue and <= int.MaxValue) ? Col.Int : Col.BigInt,
                double => Col.Float,
                byte[] => Col.VarBinary,
                _ => Col.NVarChar,
            };
        if (type == Col.NVarChar && values.Any(v => Convert.ToString(v, CultureInfo.InvariantCulture)!.Length > 4000))
            return Col.NVarCharMax;
        if (type == Col.VarBinary && values.Any(v => v is byte[] { Length: > 8000 }))
            return Col.VarBinaryMax;
        return type;
    }

    public static DateTime ToDateTime(object v) => v is string s
        ? DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
        : Convert.ToDateTime(v, CultureInfo.InvariantCulture);

    static char At(string s, int i) => i >= 0 && i < s.Length ? s[i] : '\0';

    static int EndQuote(string s, int i, char q)
    {
        for (int j = i + 1; j < s.Length; j++)
            if (s[j] == q)
            {
                if (At(s, j + 1) != q)
                    return j;
                j++;
            }
        return s.Length - 1;
    }

    static int CloseParen(string s, int open)
    {
        for (int i = open, depth = 0; i < s.Length; i++)
        {
            if (s[i] is '\'' or '"')
                i = EndQuote(s, i, s[i]);
            else if (s[i] == '(')
                depth++;
            else if (s[i] == ')' && --depth == 0)
                return i;
        }
        throw new FormatException("Unbalanced parentheses in: " + s);
    }

    /// <summary>Drops comments and N prefixes, turns [names] into "names", and splits at ; and GO.</summary>
    static List<string> Split(string sql)
    {
        var b = new StringBuilder(sql.Length);
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c == '-' && At(sql, i + 1) == '-')
            {
                while (i < sql.Length && sql[i] != '\n')
                    i++;
                b.Append('\n');
            }
            else if (c == '/' && At(sql, i + 1) == '*')
            {
                i = sql.IndexOf("*/", i + 2, StringComparison.Ordinal) + 1;
                if (i <= 0)
                    break;
                b.Append(' ');
            }
            else if (c is '\'' or '"')
            {
                int end = EndQuote(sql, i, c);
                b.Append(sql, i, end - i + 1);
                i = end;
            }
            else if (c == '[')
            {
                int end = sql.IndexOf(']', i);
                b.Append('"').Append(sql, i + 1, end - i - 1).Append('"');
                i = end;
            }
            else if (!(c is 'N' or 'n' && At(sql, i + 1) == '\'' && !char.IsLetterOrDigit(At(sql, i - 1)) && At(sql, i - 1) != '_'))
                b.Append(c);
        }
        var s = Regex.Replace(b.ToString(), @"(?im)^\s*GO\s*$", ";");
        var list = new List<string>();
        int start = 0;
        for (int i = 0, depth = 0; i < s.Length; i++)
        {
            if (s[i] is '\'' or '"')
                i = EndQuote(s, i, s[i]);
            else if (s[i] == '(')
                depth++;
            else if (s[i] == ')')
                depth--;
            else if (s[i] == ';' && depth == 0)
            {
                list.Add(s[start..i].Trim());
                start = i + 1;
            }
        }
        list.Add(s[start..].Trim());
        return list.Where(x => x.Length > 0).ToList();
    }

    /// <summary>Rewrites one T-SQL statement (already through Split) into SQLite.</summary>
    static string Rewrite(string statement)
    {
        var literals = new List<string>();
        var s = Regex.Replace(statement, "'(?:[^']|'')*'", m => { literals.Add(m.Value); return $"\u0001{literals.Count - 1}\u0002"; });
        s = Regex.Replace(s, @"(?<![\w.""])""?(?:dbo|appuser_schema)""?\.", "", I);
        s = Regex.Replace(s, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", I);
        s = Regex.Replace(s, @"\b(?:GETDATE|GETUTCDATE|SYSDATETIME|SYSUTCDATETIME)\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now')", I);
        s = Regex.Replace(s, @"\bISNULL\s*\(", "IFNULL(", I);
        s = Regex.Replace(s, @"\bLEN\s*\(", "LENGTH(", I);
        s = Regex.Replace(s, @"\(\s*MAX\s*\)", "(2147483647)", I);
        if (Regex.IsMatch(s, @"^CREATE\s+TABLE\b", I))
        {
            s = Regex.Replace(s, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+NOT\s+NULL)?\s+PRIMARY\s+KEY(?:\s+CLUSTERED)?", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
            s = Regex.Replace(s, @"\b(?:NON)?CLUSTERED\b", "", I);
            s = Regex.Replace(s, @"\b(?:N?VAR)?N?CHAR\s*\(\s*\d+\s*\)", "$0 COLLATE NOCASE", I);
        }
        var tail = "";
        var top = Regex.Match(s, @"^(SELECT\s+(?:DISTINCT\s+)?)TOP\s*(?:\(\s*([^)\s]+)\s*\)|(\d+))", I);
        if (top.Success)
        {
            s = top.Groups[1].Value + s[top.Length..];
            tail = " LIMIT " + (top.Groups[2].Success ? top.Groups[2].Value : top.Groups[3].Value);
        }
        const string outCol = @"(?:(?:INSERTED|DELETED)\.(?:""[^""]+""|\w+)|\d+)";
        var output = Regex.Match(s, $@"\bOUTPUT\s+({outCol}(?:\s*,\s*{outCol})*)", I);
        if (output.Success)
        {
            s = s.Remove(output.Index, output.Length);
            tail = " RETURNING " + Regex.Replace(output.Groups[1].Value, @"\b(?:INSERTED|DELETED)\.", "", I) + tail;
        }
        s = s.TrimEnd() + tail;
        s = Regex.Replace(s, @"(?<=\u0002\s*)\+|\+(?=\s*\u0001)", "||"); // string concatenation
        return Regex.Replace(s, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
    }
}
