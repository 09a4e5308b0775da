/*
 * Reads and writes an item's custom plugin Fields values as plain name-to-value maps. Field names
 * are resolved to searchoptions through the shared catalog. Reads become one /search request
 * filtered by item id, whose row columns are keyed by searchoption id. Writes are split by each
 * option's uid into a PUT on the item itself and one write per plugin container. Container writes
 * first GET the item's existing container rows to decide between updating the first one and
 * creating a new one, and GLPI errors become logged false results.
 */
using System.Text.Json;
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Search;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Implementazione di <see cref="IGlpiPluginFieldsService"/> sopra
/// <see cref="GlpiHttpClient"/>. I valori non sono modellati staticamente:
/// i campi sono gestiti come mappa nome-campo/valore.
/// </summary>
public sealed class GlpiPluginFieldsService : GlpiServiceBase, IGlpiPluginFieldsService
{
    /// <summary>
    /// Marker del plugin Fields nell'uid di una searchoption: nei campi custom
    /// il secondo segmento dell'uid inizia con <c>PluginFields</c>.
    /// </summary>
    private const string PluginUidMarker = "PluginFields";

    /// <summary>Searchoption <c>id</c> (standard GLPI), comune a ogni itemtype.</summary>
    private const int FieldId = 2;

    /// <summary>
    /// Every name-based read, write and existence check in this class resolves through this
    /// catalog.
    /// </summary>
    private readonly IGlpiSearchOptionCatalog _catalog;

    /// <summary>Crea il servizio.</summary>
    public GlpiPluginFieldsService(
        GlpiHttpClient client,
        IGlpiSearchOptionCatalog catalog,
        ILogger<GlpiPluginFieldsService> logger)
        : base(client, logger)
    {
        _catalog = catalog;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<GlpiSearchOption>> GetContainerFieldsAsync(
        string itemtype,
        CancellationToken cancellationToken = default)
        => (await _catalog
                .GetAllAsync(itemtype, cancellationToken)
                .ConfigureAwait(false))
            .Where(option => option.Uid?.Contains(
                PluginUidMarker,
                StringComparison.OrdinalIgnoreCase) == true)
            .OrderBy(option => option.Id)
            .ToList();

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<string, string?>> GetFieldsAsync(
        string itemtype,
        int itemId,
        IEnumerable<string> fieldNames,
        CancellationToken cancellationToken = default)
    {
        // Names are deduplicated ignoring case, keeping the first spelling, so "Colore" and
        // "colore" produce one key. No names means an empty result and no requests.
        List<string> names = fieldNames.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (names.Count == 0)
        {
            return new Dictionary<string, string?>();
        }

        // Ogni colonna restituita da GLPI e' una searchoption: i nomi si risolvono
        // sul catalogo del tipo e la lettura e' una sola search.
        Dictionary<int, string> resolved = new();
        foreach (string name in names)
        {
            GlpiSearchOption? option = await _catalog
                .FindAsync(itemtype, name, cancellationToken)
                .ConfigureAwait(false);
            if (option is null)
            {
                Logger.LogWarning(
                    "Campo '{Field}' non presente fra le searchoption di {Itemtype}: verra' restituito null.",
                    name, itemtype);
                continue;
            }

            // Keyed by searchoption id: when two names resolve to the same option, the later name
            // replaces the earlier one, which then stays null in the result.
            resolved[option.Id] = name;
        }

        // I nomi non risolti restano presenti nella risposta, valorizzati null.
        Dictionary<string, string?> result = names.ToDictionary(
            name => name,
            _ => (string?)null,
            StringComparer.OrdinalIgnoreCase);

        // When no name resolved, the all-null map is returned without any search.
        if (resolved.Count == 0)
        {
            return result;
        }

        // Displays the id column plus every resolved option. Range 0 to 1 limits the rows
        // requested, since only the first row is read.
        string url = GlpiSearchQuery.For(itemtype)
            .Where(FieldId, SearchType.Equals, itemId.ToString())
            .Display(resolved.Keys.Prepend(FieldId).ToArray())
            .Range(0, 1)
            .Build();

        JsonElement payload = await Client.GetAsync<JsonElement>(url, cancellationToken)
            .ConfigureAwait(false);

        // With no row, because there is no such item or no data array, every value stays null.
        JsonElement? row = FirstRow(payload);
        if (row is null)
        {
            Logger.LogWarning(
                "Nessun {Itemtype} con id {ItemId}: campi non leggibili.",
                itemtype, itemId);
            return result;
        }

        // Only columns present in the row replace the null default, and booleans come back as "1"
        // or "0".
        foreach ((int searchOptionId, string fieldName) in resolved)
        {
            if (row.Value.TryGetProperty(searchOptionId.ToString(), out JsonElement value))
            {
                result[fieldName] = ToStringValue(value);
            }
        }

        return result;
    }

    /// <inheritdoc />
    /// <remarks>
    /// I campi standard del tipo (senza la searchoption del plugin) vanno al
    /// PUT del tipo stesso, i campi custom ai container: i due gruppi
    /// viaggiano su chiamate distinte.
    /// </remarks>
    public async Task<bool> SetFieldsAsync(
        string itemtype,
        int itemId,
        IReadOnlyDictionary<string, object?> values,
        CancellationToken cancellationToken = default)
    {
        // An empty map succeeds at once, with no catalog lookups or requests.
        if (values.Count == 0)
        {
            return true;
        }

        // Containers are grouped ignoring case, so container names differing only by case share
        // one write. Field names inside each group keep their exact spelling.
        Dictionary<string, Dictionary<string, object?>> perContenitore = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, object?> sullItem = new(StringComparer.Ordinal);
        foreach ((string nome, object? valore) in values)
        {
            // A name the catalog does not know has no uid, so it goes to the item PUT. Only
            // options whose uid has a plugin second segment go to a container.
            string? contenitore = ItemtypeContenitore(
                (await _catalog.FindAsync(itemtype, nome, cancellationToken).ConfigureAwait(false))?.Uid);
            if (contenitore is null)
            {
                sullItem[nome] = valore;
                continue;
            }

            if (!perContenitore.TryGetValue(contenitore, out Dictionary<string, object?>? campi))
            {
                campi = new Dictionary<string, object?>(StringComparer.Ordinal);
                perContenitore[contenitore] = campi;
            }
            campi[nome] = valore;
        }

        // Combining with &= still attempts every write after a failure. The method returns true
        // only if the item PUT and every container write succeeded.
        bool successo = true;
        if (sullItem.Count > 0)
        {
            successo &= await ScriviSullItemAsync(itemtype, itemId, sullItem, cancellationToken)
                .ConfigureAwait(false);
        }

        foreach ((string contenitore, Dictionary<string, object?> campi) in perContenitore)
        {
            successo &= await ScriviSulContenitoreAsync(itemtype, itemId, contenitore, campi, cancellationToken)
                .ConfigureAwait(false);
        }

        return successo;
    }

    /// <summary>
    /// Itemtype del container dall'uid della searchoption, oppure <c>null</c>
    /// quando il campo vive direttamente sul tipo aggiornato.
    /// </summary>
    private static string? ItemtypeContenitore(string? uid)
    {
        // A null or empty uid means the field lives on the item.
        if (string.IsNullOrEmpty(uid))
        {
            return null;
        }

        // Needs at least three segments, with the second starting with the marker ignoring case.
        // "A.PluginFieldsX.c" gives "PluginFieldsX", while "A.PluginFieldsX" and "A.b.c" give
        // null.
        string[] segmenti = uid.Split('.');
        return segmenti.Length >= 3
            && segmenti[1].StartsWith(PluginUidMarker, StringComparison.OrdinalIgnoreCase)
                ? segmenti[1]
                : null;
    }

    /// <summary>
    /// Aggiorna i campi standard del tipo con una sola PUT di tipo <c>update</c>.
    /// </summary>
    private async Task<bool> ScriviSullItemAsync(
        string itemtype,
        int itemId,
        Dictionary<string, object?> campi,
        CancellationToken cancellationToken)
    {
        // The id is set first, so a field named "id" in the map would overwrite it. The body sent
        // is {"input": {...}} to the itemtype endpoint.
        Dictionary<string, object?> input = new(StringComparer.Ordinal) { ["id"] = itemId };
        foreach ((string nome, object? valore) in campi)
        {
            input[nome] = valore;
        }

        try
        {
            await Client.PutAsync<Dictionary<string, object?>, object?>(
                Uri.EscapeDataString(itemtype),
                new Dictionary<string, object?> { ["input"] = input },
                cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (GlpiApiException exception)
        {
            Logger.LogError(
                exception,
                "Scrittura dei campi su {Itemtype}/{ItemId} non riuscita: {Body}",
                itemtype, itemId, exception.RawBody);
            return false;
        }
    }

    /// <summary>
    /// Aggiorna il primo container esistente dell'item o ne crea uno nuovo.
    /// </summary>
    private async Task<bool> ScriviSulContenitoreAsync(
        string itemtype,
        int itemId,
        string contenitore,
        Dictionary<string, object?> campi,
        CancellationToken cancellationToken)
    {
        try
        {
            // Lists the container rows already attached to the item. The GET sits inside the try,
            // so its GlpiApiException is also logged and gives false.
            List<JsonElement>? esistenti = await Client.GetAsync<List<JsonElement>>(
                    $"{Uri.EscapeDataString(itemtype)}/{itemId}/{Uri.EscapeDataString(contenitore)}",
                    cancellationToken)
                .ConfigureAwait(false);
            // Only the first row is considered, and only when it is an object with an "id"
            // property. A null list, an empty list or any other first element leads to creation.
            int? containerId = esistenti?.FirstOrDefault() is { ValueKind: JsonValueKind.Object } row
                && row.TryGetProperty("id", out JsonElement id)
                    ? id.GetInt32()
                    : null;

            Dictionary<string, object?> input = new(StringComparer.Ordinal);
            foreach ((string nome, object? valore) in campi)
            {
                input[nome] = valore;
            }

            // An existing container is updated by its own id. Otherwise a new one is created and
            // linked to the item through items_id and itemtype.
            if (containerId is int esistente)
            {
                input["id"] = esistente;
                await Client.PutAsync<Dictionary<string, object?>, object?>(
                    Uri.EscapeDataString(contenitore),
                    new Dictionary<string, object?> { ["input"] = input },
                    cancellationToken).ConfigureAwait(false);
            }
            else
            {
                input["items_id"] = itemId;
                input["itemtype"] = itemtype;
                await Client.PostAsync<Dictionary<string, object?>, object?>(
                    Uri.EscapeDataString(contenitore),
                    new Dictionary<string, object?> { ["input"] = input },
                    cancellationToken).ConfigureAwait(false);
            }

            return true;
        }
        catch (GlpiApiException exception)
        {
            Logger.LogError(
                exception,
                "Scrittura del container {Contenitore} su {Itemtype}/{ItemId} non riuscita: {Body}",
                contenitore, itemtype, itemId, exception.RawBody);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> FindMissingFieldsAsync(
        string itemtype,
        IEnumerable<string> expectedFieldNames,
        CancellationToken cancellationToken = default)
    {
        List<string> missing = new();
        // Each distinct name, compared ignoring case, costs one catalog lookup. Missing names come
        // back in input order with their first spelling.
        foreach (string name in expectedFieldNames.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            GlpiSearchOption? option = await _catalog
                .FindAsync(itemtype, name, cancellationToken)
                .ConfigureAwait(false);
            if (option is null)
            {
                missing.Add(name);
            }
        }

        return missing;
    }

    /// <summary>
    /// Prima riga del campo "data" del payload di <c>/search</c>, se presente.
    /// </summary>
    private static JsonElement? FirstRow(JsonElement payload)
    {
        // Anything but an object holding a "data" array has no row.
        if (payload.ValueKind != JsonValueKind.Object
            || !payload.TryGetProperty("data", out JsonElement data)
            || data.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        // Returns the first element whatever its JSON kind; an empty array gives null.
        foreach (JsonElement row in data.EnumerateArray())
        {
            return row;
        }

        return null;
    }

    /// <summary>
    /// Converte un valore JSON di colonna in stringa nullable: null per i valori
    /// assenti, "1"/"0" per i booleani, testo grezzo per numeri, oggetti e array.
    /// </summary>
    private static string? ToStringValue(JsonElement value)
    {
        // For example, 3.50 gives "3.50" exactly as written, true gives "1", and an object or
        // array gives its raw JSON text.
        return value.ValueKind switch
        {
            JsonValueKind.Undefined or JsonValueKind.Null => null,
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => value.GetRawText(),
            JsonValueKind.True => "1",
            JsonValueKind.False => "0",
            _ => value.GetRawText(),
        };
    }
}
