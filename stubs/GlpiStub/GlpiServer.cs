// Stand-in for a GLPI server, written for this library's tests and example: not GLPI.
// It keeps items in memory and answers only the apirest.php routes that the library calls,
// computing every answer from the items it holds. Search options come from searchoptions.json.
using System.Globalization;
using System.Text.Json.Nodes;

namespace GlpiStub;

public static class GlpiStubApp
{
    /// <summary>Builds the app; settings and the data file are read from beside the binaries.</summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
        var server = new GlpiServer(app.Configuration["AppToken"]!, app.Configuration["UserToken"]!,
            Path.Combine(AppContext.BaseDirectory, "searchoptions.json"));
        // All items live in this single in-memory server and are lost when the app stops, unlike
        // GLPI, which keeps them in its database.
        app.Map("/apirest.php/{**path}", (HttpContext context, string? path) => server.HandleAsync(context, path ?? string.Empty));
        return app;
    }
}

public sealed class GlpiServer(string appToken, string userToken, string searchOptionsFile)
{
    private sealed record Criterion(int Field, string SearchType, string Value, string? Link);

    private sealed record Search(List<Criterion> Criteria, List<int> Display, string? Range, int? Sort, string? Order, bool UidColumns);

    private readonly Dictionary<string, Dictionary<int, JsonObject>> _options = JsonNode.Parse(File.ReadAllText(searchOptionsFile), documentOptions: new() { CommentHandling = System.Text.Json.JsonCommentHandling.Skip })!.AsObject()
        .ToDictionary(t => t.Key, t => t.Value!.AsObject().ToDictionary(o => int.Parse(o.Key), o => o.Value!.AsObject()), StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, SortedDictionary<int, JsonObject>> _items = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _sessions = [];
    private readonly Lock _lock = new();

    public async Task<IResult> HandleAsync(HttpContext context, string path)
    {
        var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
        var body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        lock (_lock)
        {
            return Handle(context.Request, path.Split('/', StringSplitOptions.RemoveEmptyEntries), body);
        }
    }

    private IResult Handle(HttpRequest request, string[] parts, JsonNode? body)
    {
        var first = parts.FirstOrDefault() ?? string.Empty;
        var session = request.Headers["Session-Token"].ToString();
        if (Is(first, "initSession"))
        {
            if (request.Headers["App-Token"] != appToken) return Error(400, "ERROR_WRONG_APP_TOKEN_PARAMETER", "App-Token non valido.");
            // Only the user_token form of Authorization is accepted; GLPI also opens a session
            // from Basic login and password, which this stub answers with 401.
            if (request.Headers.Authorization != "user_token " + userToken) return Error(401, "ERROR_GLPI_LOGIN_USER_TOKEN", "user_token non valido.");
            var token = Guid.NewGuid().ToString("N");
            _sessions.Add(token);
            return Results.Json(new JsonObject { ["session_token"] = token });
        }
        if (Is(first, "killSession"))
        {
            _sessions.Remove(session);
            return Results.Ok();
        }
        // Sessions here never expire, unlike GLPI, where a session token stops working once its
        // session times out.
        if (request.Headers["App-Token"] != appToken || !_sessions.Contains(session))
            return Error(401, "ERROR_SESSION_TOKEN_INVALID", "Session-Token non valido o scaduto.");

        // Only these routes are served: GLPI also deletes items and updates by itemtype/id in the
        // path, which here fall through to the 400 error, and a one-part GET such as getMyProfiles
        // is read as an itemtype and gives an empty list.
        return (request.Method, parts.Length) switch
        {
            ("GET", 2) when Is(first, "listSearchOptions") => ListSearchOptions(parts[1]),
            ("GET", 2) when Is(first, "search") => Find(parts[1], FromQuery(request.Query)),
            ("POST", 2) when Is(first, "search") => Find(parts[1], FromBody(body!)),
            ("GET", 1) => List(first, request.Query),
            ("GET", 2) => Get(first, parts[1]) is { } item ? Results.Json(item) : Error(404, "ERROR_ITEM_NOT_FOUND", $"Nessun {first} con id {parts[1]}."),
            ("GET", 3) => Page(Get(first, parts[1]) is { } parent ? Children(first, parent, parts[2]) : [], request.Query["range"]),
            ("POST", 1) => Create(first, body?["input"]),
            ("POST", 3) => Create(parts[2], body?["input"]),
            ("PUT", 1) => Update(first, body?["input"]),
            _ => Error(400, "ERROR_RESOURCE_NOT_FOUND_NOR_COMMONDBTM", "Risorsa non gestita."),
        };
    }

    /// <summary>
    /// Each option carries only name, table, field, datatype and uid here; GLPI lists more keys per
    /// option, such as available_searchtypes.
    /// </summary>
    private IResult ListSearchOptions(string itemtype)
    {
        var result = new JsonObject { ["common"] = "Caratteristiche" };
        foreach (var (id, option) in Options(itemtype))
            result[id.ToString(CultureInfo.InvariantCulture)] = new JsonObject
            {
                ["name"] = Text(option["name"]), ["table"] = Text(option["table"]), ["field"] = Text(option["field"]),
                ["datatype"] = Text(option["datatype"]), ["uid"] = Text(option["uid"]),
            };
        return Results.Json(result);
    }

    private static Search FromQuery(IQueryCollection query)
    {
        var criteria = new List<Criterion>();
        for (var i = 0; query.ContainsKey($"criteria[{i}][field]"); i++)
            criteria.Add(new(int.Parse(query[$"criteria[{i}][field]"]!), query[$"criteria[{i}][searchtype]"]!, query[$"criteria[{i}][value]"].ToString(), query[$"criteria[{i}][link]"]));
        var display = new List<int>();
        for (var i = 0; query.ContainsKey($"forcedisplay[{i}]"); i++)
            display.Add(int.Parse(query[$"forcedisplay[{i}]"]!));
        return new(criteria, display, query["range"], query.ContainsKey("sort") ? int.Parse(query["sort"]!) : null, query["order"], query["uid_cols"] == "true");
    }

    private static Search FromBody(JsonNode body) => new(
        [.. (body["criteria"]?.AsArray() ?? []).Select(c => new Criterion(int.Parse(Text(c!["field"])!), Text(c["searchtype"])!, Text(c["value"]) ?? string.Empty, Text(c["link"])))],
        [.. (body["forcedisplay"]?.AsArray() ?? []).Select(f => int.Parse(Text(f)!))],
        Text(body["range"]), body["sort"] is { } sort ? int.Parse(Text(sort)!) : null, Text(body["order"]), Text(body["uid_cols"]) == "true");

    /// <summary>Search engine: criteria in order (AND by default, OR), sort, range, columns by id or uid.</summary>
    private IResult Find(string itemtype, Search search)
    {
        var options = Options(itemtype);
        var found = Table(itemtype).Values.Where(item => Matches(itemtype, item, options, search.Criteria)).ToList();
        if (search.Sort is { } sort && options.TryGetValue(sort, out var sortOption))
        {
            found = [.. found.OrderBy(item => Raw(itemtype, item, sortOption), ValueComparer.Instance)];
            if (Is(search.Order, "DESC")) found.Reverse();
        }

        var (start, end) = Range(search.Range);
        var page = found.Skip(start).Take(end - start + 1).ToList();
        var columns = new[] { 1, 2 }.Concat(search.Criteria.Select(c => c.Field)).Concat(search.Display).Concat(search.Sort is { } shown ? [shown] : []).Distinct().Where(options.ContainsKey).ToList();
        var rows = new JsonArray();
        foreach (var item in page)
        {
            var row = new JsonObject();
            foreach (var column in columns)
                if (Format(Raw(itemtype, item, options[column]), options[column]) is { } value)
                    row[search.UidColumns ? Text(options[column]["uid"])! : column.ToString(CultureInfo.InvariantCulture)] = value;
            rows.Add(row);
        }

        return Results.Json(new JsonObject
        {
            ["totalcount"] = found.Count, ["count"] = page.Count,
            ["sort"] = new JsonArray(search.Sort ?? 1), ["order"] = new JsonArray(search.Order ?? "ASC"),
            ["data"] = rows, ["content-range"] = $"{start}-{start + page.Count - 1}/{found.Count}",
        });
    }

    private bool Matches(string itemtype, JsonObject item, Dictionary<int, JsonObject> options, List<Criterion> criteria)
    {
        bool? result = null;
        foreach (var criterion in criteria)
        {
            var match = options.TryGetValue(criterion.Field, out var option) && Matches(itemtype, item, option, criterion);
            result = result is null ? match : Is(criterion.Link, "OR") ? result.Value || match : result.Value && match;
        }
        return result ?? true;
    }

    /// <summary>
    /// A dropdown column compares the linked id with equals and notequals, its name with contains;
    /// a number column compares a numeric value for equality with contains too.
    /// </summary>
    private bool Matches(string itemtype, JsonObject item, JsonObject option, Criterion criterion)
    {
        var text = Raw(itemtype, item, option);
        var key = Text(option["linkfield"]) is { } linkfield ? Text(item[linkfield]) : text;
        return criterion.SearchType.ToLowerInvariant() switch
        {
            "contains" when Text(option["datatype"]) == "number" && decimal.TryParse(criterion.Value, CultureInfo.InvariantCulture, out _) =>
                text is not null && ValueComparer.Instance.Compare(text, criterion.Value) == 0,
            "contains" => criterion.Value.Length == 0 || text?.Contains(criterion.Value, StringComparison.OrdinalIgnoreCase) == true,
            "equals" => string.Equals(key, criterion.Value, StringComparison.OrdinalIgnoreCase),
            "notequals" => !string.Equals(key, criterion.Value, StringComparison.OrdinalIgnoreCase),
            "lessthan" => text is not null && ValueComparer.Instance.Compare(text, criterion.Value) < 0,
            "morethan" => text is not null && ValueComparer.Instance.Compare(text, criterion.Value) > 0,
            _ => false,
        };
    }

    /// <summary>
    /// The value of a column as text: a field of the item; with "join" and "linkfield", a field of
    /// the linked item; with "join" alone, a field (or, for "count", the number) of the sub-items.
    /// </summary>
    private string? Raw(string itemtype, JsonObject item, JsonObject option)
    {
        var field = Text(option["field"])!;
        if (Text(option["join"]) is not { } join) return Text(item[field]);
        if (Text(option["linkfield"]) is { } linkfield) return Text(Get(join, Text(item[linkfield]))?[field]);
        var children = Children(itemtype, item, join);
        return Text(option["datatype"]) == "count"
            ? children.Count().ToString(CultureInfo.InvariantCulture)
            : children.Select(c => Text(c[field])).FirstOrDefault(v => v is not null);
    }

    private static JsonNode? Format(string? text, JsonObject option) =>
        text is null ? null
        : Text(option["datatype"]) is "number" or "bool" or "count" && long.TryParse(text, CultureInfo.InvariantCulture, out var number) ? JsonValue.Create(number)
        : JsonValue.Create(text);

    private IResult List(string itemtype, IQueryCollection query)
    {
        var filters = query.Where(q => q.Key.StartsWith("searchText[", StringComparison.Ordinal)).ToList();
        var items = Table(itemtype).Values
            .Where(item => filters.All(f => Text(item[f.Key["searchText[".Length..^1]])?.Contains(f.Value.ToString(), StringComparison.OrdinalIgnoreCase) == true));
        return Page(items, query["range"]);
    }

    /// <summary>The items within range=a-b (default 0-49), as a JSON list.</summary>
    private static IResult Page(IEnumerable<JsonObject> items, string? range)
    {
        var (start, end) = Range(range);
        return Results.Json(new JsonArray([.. items.Skip(start).Take(end - start + 1).Select(i => i.DeepClone())]));
    }

    /// <summary>Sub-items point at their parent by itemtype + items_id or by its foreign key (users_id, tickets_id, ...).</summary>
    private IEnumerable<JsonObject> Children(string itemtype, JsonObject parent, string subitemtype)
    {
        var id = Text(parent["id"]);
        var foreignKey = itemtype.ToLowerInvariant() + "s_id";
        return Table(subitemtype).Values.Where(c => (Is(Text(c["itemtype"]), itemtype) && Text(c["items_id"]) == id) || Text(c[foreignKey]) == id);
    }

    private IResult Create(string itemtype, JsonNode? input)
    {
        if (input is JsonArray list) return Results.Json(new JsonArray([.. list.Select(i => Create(itemtype, i!.AsObject()))]), statusCode: 201);
        if (input is not JsonObject item) return Error(400, "ERROR_BAD_ARRAY", "Il campo input e' obbligatorio.");
        if (Is(itemtype, "Ticket") && string.IsNullOrWhiteSpace(Text(item["content"])))
            return Error(400, "ERROR_GLPI_ADD", "Il contenuto del ticket e' obbligatorio.");
        return Results.Json(Create(itemtype, item), statusCode: 201);
    }

    private JsonObject Create(string itemtype, JsonObject input)
    {
        var table = Table(itemtype);
        var id = table.Count == 0 ? 1 : table.Keys.Last() + 1;
        var item = input.DeepClone().AsObject();
        item["id"] = id;
        item["date_creation"] = Now();
        item["date_mod"] = Now();
        item.TryAdd("is_deleted", 0);
        table[id] = item;
        LogAssignment(itemtype, item, input);
        return new JsonObject { ["id"] = id, ["message"] = string.Empty };
    }

    private IResult Update(string itemtype, JsonNode? input)
    {
        var answer = new JsonArray();
        foreach (var changes in input is JsonArray list ? list.Select(i => i!.AsObject()) : [input!.AsObject()])
        {
            var id = Text(changes["id"]);
            if (Get(itemtype, id) is not { } item) return Error(400, "ERROR_GLPI_UPDATE", $"Nessun {itemtype} con id {id}.");
            foreach (var (key, value) in changes) item[key] = value?.DeepClone();
            item["date_mod"] = Now();
            LogAssignment(itemtype, item, changes);
            answer.Add(new JsonObject { [id!] = true, ["message"] = string.Empty });
        }
        return Results.Json(answer);
    }

    /// <summary>A technician assigned to a ticket leaves a Log entry, as the history of the ticket.</summary>
    private void LogAssignment(string itemtype, JsonObject ticket, JsonObject input)
    {
        if (!Is(itemtype, "Ticket") || Text(input["_users_id_assign"]) is not { } user) return;
        Create("Log", new JsonObject
        {
            ["itemtype"] = "Ticket", ["items_id"] = ticket["id"]!.DeepClone(), ["itemtype_link"] = "User",
            ["linked_action"] = 15, ["id_search_option"] = 5, ["new_value"] = Text(Get("User", user)?["name"]) ?? user,
        });
    }

    private Dictionary<int, JsonObject> Options(string itemtype) => _options.GetValueOrDefault(itemtype) ?? [];

    private SortedDictionary<int, JsonObject> Table(string itemtype) =>
        _items.TryGetValue(itemtype, out var table) ? table : _items[itemtype] = [];

    private JsonObject? Get(string itemtype, string? id) => int.TryParse(id, out var key) ? Table(itemtype).GetValueOrDefault(key) : null;

    private static (int Start, int End) Range(string? range)
    {
        var bounds = (string.IsNullOrEmpty(range) ? "0-49" : range).Split('-');
        return (int.Parse(bounds[0]), int.Parse(bounds[1]));
    }

    private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    private static bool Is(string? value, string expected) => string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);

    private static string? Text(JsonNode? node) => node switch
    {
        null => null,
        JsonValue value when value.TryGetValue<string>(out var text) => text,
        _ => node.ToJsonString(),
    };

    private static IResult Error(int status, string code, string message) => Results.Json(new[] { code, message }, statusCode: status);

    /// <summary>Numbers compare as numbers, anything else as case-insensitive text; null sorts first.</summary>
    private sealed class ValueComparer : IComparer<string?>
    {
        public static readonly ValueComparer Instance = new();

        public int Compare(string? x, string? y) =>
            decimal.TryParse(x, CultureInfo.InvariantCulture, out var a) && decimal.TryParse(y, CultureInfo.InvariantCulture, out var b)
                ? a.CompareTo(b)
                : string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
    }
}
