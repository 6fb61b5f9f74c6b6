// Stand-in for CalraNex's HTTP API backend (not in this code): every path the clients call is served
// from a JSON document store. The path's first segment after /api names the resource, its last
// segment the action: Get…/by-…/plain GET read rows filtered by the parameters that name a field,
// Upsert/Add/Update/Sync/Create…/POST/PUT store rows by key (an empty key makes a new row), Delete/Remove…/DELETE remove them.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalraNex.Stubs.Backend;

public static class BackendApp
{
    public static WebApplication Build(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (builder.Configuration["urls"] == null)
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        var store = new JsonStore(builder.Configuration["store"] ?? "backend-store.json", builder.Configuration["seed"]);

        var app = builder.Build();
        app.MapGet("/", () => Results.Ok(new { status = "Online" }));
        app.MapGet("/health", () => Results.Ok(new { status = "Healthy" }));
        app.MapGet("/api/health", () => Results.Ok(new { status = "Healthy" }));
        // Update:VersionUrl and Update:InstallerUrl: files put in <store folder>/update.
        app.MapGet("/update/{file}", (string file) =>
        {
            var path = Path.Combine(store.Folder, "update", Path.GetFileName(file));
            return File.Exists(path) ? Results.File(path, file.EndsWith(".txt") ? "text/plain" : "application/octet-stream") : Results.NotFound();
        });
        // ScorecardPdfService.UploadScorecardAsync: form part "scorecard" kept in <store folder>/SignedOff.
        app.MapPost("/SignedOff/upload.php", UploadScorecard);
        app.MapPost("/api/SignedOff/upload.php", UploadScorecard);
        app.Map("/{**path}", (HttpContext ctx, string? path) => HandleAsync(ctx, store, path ?? ""));
        return app;

        async Task<IResult> UploadScorecard(HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            if (form.Files["scorecard"] is not { } file)
                return Results.BadRequest(new { success = false, message = "no scorecard part" });
            var folder = Directory.CreateDirectory(Path.Combine(store.Folder, "SignedOff")).FullName;
            await using (var target = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName))))
                await file.CopyToAsync(target);
            return Results.Ok(new { success = true, fileName = file.FileName });
        }
    }

    static async Task<IResult> HandleAsync(HttpContext ctx, JsonStore store, string path)
    {
        var segs = path.Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (segs.Count > 0 && segs[0].Equals("api", StringComparison.OrdinalIgnoreCase))
            segs.RemoveAt(0);
        if (segs.Count == 0)
            return Results.Ok(new { status = "Online" });

        var resource = segs[0];
        var action = segs.Count > 1 ? segs[^1] : "";
        if (segs.Count == 1 && resource.IndexOf('-') is > 0 and var dash)
            (resource, action) = (resource[..dash], resource[(dash + 1)..]);

        var criteria = new JsonObject();
        for (int i = 1; i < segs.Count - 1; i++)
            if (segs[i].StartsWith("by-", StringComparison.OrdinalIgnoreCase))
            {
                criteria[segs[i][3..]] = segs[i + 1];
                action = segs[i];
            }
        foreach (var (name, values) in ctx.Request.Query)
            criteria[name] = string.Join(",", values.ToArray());

        JsonNode? body = null;
        if (ctx.Request.ContentLength > 0 || ctx.Request.Headers.TransferEncoding.Count > 0)
        {
            try { body = await JsonNode.ParseAsync(ctx.Request.Body); }
            catch (JsonException ex) { return Results.BadRequest(new { success = false, message = ex.Message }); }
        }

        var a = action.ToLowerInvariant();
        var method = ctx.Request.Method;
        var kind = a.StartsWith("get") || a.StartsWith("by-") || a.Contains("-by-") || a == "all" ? 'R'
            : a.StartsWith("delete") || a.StartsWith("remove") ? 'D'
            : a.StartsWith("upsert") || a.StartsWith("add") || a.StartsWith("update") || a.StartsWith("sync") || a.StartsWith("create") ? 'W'
            : HttpMethods.IsGet(method) ? 'R' : HttpMethods.IsDelete(method) ? 'D' : 'W';

        if (kind == 'W')
            return Json(store.Upsert(resource, Rows(body)));

        if (body is JsonObject fields)
            foreach (var (name, value) in fields)
                if (kind == 'R' || value is not JsonObject and not JsonArray)
                    criteria[name] = value?.DeepClone();
        if (kind == 'D')
        {
            int deleted = body is JsonArray ? Rows(body).Sum(r => store.Delete(resource, r)) : store.Delete(resource, criteria);
            return Json(new JsonObject { ["success"] = true, ["message"] = $"{deleted} deleted", ["deleted"] = deleted });
        }

        var rows = store.Find(resource, criteria);
        // Get<Resource> answers one row (or null); Get<Field> ending in Id answers that field's bare value.
        if (a == "get" + resource.ToLowerInvariant())
            return Json(rows.FirstOrDefault());
        if (a.StartsWith("get") && a.EndsWith("id") && JsonStore.Field(store.Find(resource, []).FirstOrDefault(), action[3..]) is { } field)
            return Json(rows.Count > 0 ? rows[0][field]?.DeepClone() : null);
        return Json(new JsonArray(rows.Select(r => (JsonNode)r).ToArray()));
    }

    // A body is one row, an array of rows, or an object wrapping one array of rows ({ members: [...] }).
    static List<JsonObject> Rows(JsonNode? body) => body switch
    {
        JsonArray array => array.OfType<JsonObject>().ToList(),
        JsonObject o when o.Count == 1 && o.Single().Value is JsonArray inner => inner.OfType<JsonObject>().ToList(),
        JsonObject o => [o],
        _ => []
    };

    static IResult Json(JsonNode? node) => Results.Text(node?.ToJsonString() ?? "null", "application/json");
}

/// <summary>The rows of each resource, kept in one JSON file ({ "Resource": [ {...}, ... ] }).</summary>
public sealed class JsonStore
{
    readonly string _file;
    readonly Dictionary<string, List<JsonObject>> _tables = new(StringComparer.OrdinalIgnoreCase);

    public JsonStore(string file, string? seed = null)
    {
        _file = Path.GetFullPath(file);
        Directory.CreateDirectory(Folder);
        var source = File.Exists(_file) ? _file : seed;
        if (source != null && JsonNode.Parse(File.ReadAllText(source)) is JsonObject root)
            foreach (var (name, rows) in root)
                _tables[name] = rows is JsonArray array ? array.OfType<JsonObject>().Select(r => (JsonObject)r.DeepClone()).ToList() : [];
    }

    public string Folder => Path.GetDirectoryName(_file)!;

    public List<JsonObject> Find(string resource, JsonObject criteria)
    {
        lock (_tables)
        {
            var table = Table(resource);
            var filters = new List<(Func<JsonObject, JsonNode?[]> Values, string Wanted)>();
            foreach (var (name, value) in criteria)
            {
                var wanted = Text(value);
                if (table.Any(r => Field(r, name) != null))
                    filters.Add((r => [Get(r, name)], wanted));
                else if (name.EndsWith("Ids", StringComparison.OrdinalIgnoreCase) && table.Any(r => Field(r, name[..^1]) != null))
                    filters.Add((r => [Get(r, Field(r, name[..^1]) ?? "")], wanted));
                else if (name.EndsWith("email", StringComparison.OrdinalIgnoreCase))
                    filters.Add((r => r.Where(p => p.Key.EndsWith("email", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).ToArray(), wanted));
            }
            return table.Where(r => filters.All(f => f.Values(r).Any(v => Same(v, f.Wanted) || f.Wanted.Split(',').Any(w => Same(v, w)))))
                        .Select(r => (JsonObject)r.DeepClone()).ToList();
        }
    }

    /// <summary>Stores each row by its key (merging into a stored row), or removes it when flagged isDelete/isDeleted.</summary>
    public JsonObject Upsert(string resource, List<JsonObject> rows)
    {
        int inserted = 0, updated = 0, deleted = 0;
        var result = new JsonObject { ["success"] = true };
        lock (_tables)
        {
            var table = Table(resource);
            foreach (var row in rows)
            {
                var key = KeyName(resource, row, table);
                var match = Match(table, row, key);
                if (new[] { "isDelete", "isDeleted" }.Any(f => Text(Get(row, f)) == "true"))
                {
                    if (match != null && table.Remove(match)) deleted++;
                    continue;
                }
                if (match == null)
                {
                    match = (JsonObject)row.DeepClone();
                    if (key != null && IsEmpty(Get(match, key)))
                        match[Field(match, key) ?? key] = table.Select(r => decimal.TryParse(Text(Get(r, key)), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                    table.Add(match);
                    inserted++;
                }
                else
                {
                    foreach (var (name, value) in row)
                        match[Field(match, name) ?? name] = value?.DeepClone();
                    updated++;
                }
                if (key != null)
                    result[char.ToLowerInvariant(key[0]) + key[1..]] = Get(match, key)?.DeepClone();
            }
            Save();
        }
        result["message"] = $"{inserted} inserted, {updated} updated, {deleted} deleted";
        result["inserted"] = inserted;
        result["updated"] = updated;
        result["deleted"] = deleted;
        return result;
    }

    /// <summary>Removes the rows that match every field the criteria name with a value; a row's sync state (isDelete, isDeleted,
    /// action, syncRequired) says what to do with it and names no row.</summary>
    public int Delete(string resource, JsonObject criteria)
    {
        lock (_tables)
        {
            var by = criteria.Where(p => p.Value != null && !new[] { "isDelete", "isDeleted", "action", "syncRequired" }.Contains(p.Key, StringComparer.OrdinalIgnoreCase)).ToList();
            if (by.Count == 0)
                return 0;
            int removed = Table(resource).RemoveAll(r => by.All(p => Same(Get(r, p.Key), Text(p.Value))));
            Save();
            return removed;
        }
    }

    List<JsonObject> Table(string resource) =>
        _tables.TryGetValue(resource, out var table) ? table : _tables[resource] = [];

    // The row key: <Resource>Id, <Resource>V1Id, Id, or the first *Id field naming the resource; from the row or else the stored rows.
    // A device's own SQLite id (sqlite…Id) keys no server row: the server gives such a row its own key.
    static string? KeyName(string resource, JsonObject row, List<JsonObject> table)
    {
        foreach (var sample in table.Prepend(row).Take(2))
            foreach (var name in new[] { resource + "Id", resource + "V1Id", "Id" })
                if (Field(sample, name) is { } found)
                    return found;
        return table.Prepend(row).Take(2).SelectMany(r => r.Select(p => p.Key))
            .FirstOrDefault(n => n.EndsWith("Id", StringComparison.OrdinalIgnoreCase) && n.Contains(resource, StringComparison.OrdinalIgnoreCase)
                                 && !n.StartsWith("sqlite", StringComparison.OrdinalIgnoreCase));
    }

    // The stored row with the same key. A row that carries its key empty (0) is a new row, as a server gives it its own key;
    // one that carries no key is the stored row with the same values in all its other *Id fields (a member's role: the same
    // member and role), so a stored key is never overwritten by 0. A device's own SQLite id (sqlite…Id) names no stored row.
    static JsonObject? Match(List<JsonObject> table, JsonObject row, string? key)
    {
        if (key != null && Field(row, key) is { } sent)
            return IsEmpty(row[sent]) ? null : table.FirstOrDefault(r => Same(Get(r, key), Text(row[sent])));
        var ids = row.Where(p => p.Key.EndsWith("Id", StringComparison.OrdinalIgnoreCase) && p.Value != null
                                 && !p.Key.StartsWith("sqlite", StringComparison.OrdinalIgnoreCase)).ToList();
        return ids.Count == 0 ? null : table.FirstOrDefault(r => ids.All(p => Same(Get(r, p.Key), Text(p.Value))));
    }

    void Save()
    {
        var root = new JsonObject();
        foreach (var (name, rows) in _tables)
            root[name] = new JsonArray(rows.Select(r => (JsonNode)r.DeepClone()).ToArray());
        File.WriteAllText(_file + ".tmp", root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        File.Move(_file + ".tmp", _file, true);
    }

    public static string? Field(JsonObject? row, string name) =>
        row?.Select(p => p.Key).FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));

    static JsonNode? Get(JsonObject row, string name) => Field(row, name) is { } f ? row[f] : null;

    static bool IsEmpty(JsonNode? v) => Text(v) is "" or "0" or "00000000-0000-0000-0000-000000000000";

    static string Text(JsonNode? v) => v switch
    {
        null => "",
        JsonValue s when s.GetValueKind() == JsonValueKind.String => s.GetValue<string>(),
        _ => v.ToJsonString()
    };

    static bool Same(JsonNode? stored, string wanted)
    {
        var text = Text(stored);
        if (string.Equals(text, wanted, StringComparison.OrdinalIgnoreCase))
            return true;
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var m)
            && decimal.TryParse(wanted, NumberStyles.Number, CultureInfo.InvariantCulture, out var n))
            return m == n;
        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d)
            && DateTime.TryParse(wanted, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var e) && d == e;
    }
}
