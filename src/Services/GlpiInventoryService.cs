/*
 * Wraps the GLPI inventory endpoints: reading, creating and updating assets, changing their state,
 * searching them by serial or inventory number, linking them to tickets and counting how many
 * items of a type reference a given value. Writes go straight through GlpiHttpClient, with the
 * itemtype percent-encoded as the path. Searches first resolve field names to numeric searchoption
 * ids through the shared catalog. They then build a /search URL with GlpiSearchQuery and parse the
 * raw JSON rows by those ids.
 */
using System.Globalization;
using System.Text.Json;
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Common;
using Landelin.Glpi.Client.Models.Inventory;
using Landelin.Glpi.Client.Search;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Implementazione di <see cref="IGlpiInventoryService"/> sopra
/// <see cref="GlpiHttpClient"/>. Le ricerche e i conteggi risolvono la
/// searchoption di volta in volta via <see cref="IGlpiSearchOptionCatalog"/>.
/// </summary>
public sealed class GlpiInventoryService : GlpiServiceBase, IGlpiInventoryService
{
    /// <summary>Searchoption di <c>id</c>, comune a tutti gli itemtype.</summary>
    private const int FieldId = 2;

    /// <summary>Searchoption di <c>name</c>, comune a tutti gli itemtype.</summary>
    private const int FieldName = 1;

    /// <summary>
    /// Looked up per itemtype on every search and count, unlike FieldId and FieldName, which are
    /// fixed constants.
    /// </summary>
    private readonly IGlpiSearchOptionCatalog _catalog;

    /// <summary>Crea il servizio.</summary>
    public GlpiInventoryService(
        GlpiHttpClient client,
        IGlpiSearchOptionCatalog catalog,
        ILogger<GlpiInventoryService> logger)
        : base(client, logger)
    {
        _catalog = catalog;
    }

    /// <inheritdoc />
    public Task<AssetModel?> GetAssetAsync(
        string itemtype,
        int id,
        CancellationToken cancellationToken = default)
        => Client.GetAsync<AssetModel>($"{Escape(itemtype)}/{id}", cancellationToken);

    /// <inheritdoc />
    public Task<GLPIGenericResponseModel?> CreateAssetAsync(
        string itemtype,
        AssetInput input,
        CancellationToken cancellationToken = default)
        => Client.PostAsync<AssetCreateRequest, GLPIGenericResponseModel?>(
            Escape(itemtype),
            new AssetCreateRequest { Input = input },
            cancellationToken);

    /// <summary>
    /// Censimento massivo: invia tutti gli <paramref name="inputs"/> con una
    /// sola chiamata POST (GLPI accetta un elenco di input), invece di una
    /// chiamata HTTP per asset. Se anche un solo elemento e' rifiutato, e'
    /// segnalato nel log con il numero degli scarti.
    /// </summary>
    public async Task<IReadOnlyList<GLPIGenericResponseModel>> CreateAssetsAsync(
        string itemtype,
        IReadOnlyList<AssetInput> inputs,
        CancellationToken cancellationToken = default)
    {
        // An empty batch returns at once with no HTTP call, so GLPI never receives an empty input
        // list.
        if (inputs.Count == 0)
        {
            return Array.Empty<GLPIGenericResponseModel>();
        }

        // A null response body becomes an empty list, so no warning is logged and the caller gets
        // zero results.
        List<GLPIGenericResponseModel> risultati = await Client.PostAsync<AssetBatchCreateRequest, List<GLPIGenericResponseModel>>(
                Escape(itemtype),
                new AssetBatchCreateRequest { Input = inputs },
                cancellationToken)
            .ConfigureAwait(false) ?? new List<GLPIGenericResponseModel>();

        // An entry with Id 0 or below counts as rejected. For example, ids 12, 0 and 14 log 1 of
        // 3. The total is the number of returned entries, not of inputs sent.
        int scartati = risultati.Count(r => r.Id <= 0);
        if (scartati > 0)
        {
            Logger.LogWarning(
                "Censimento massivo su {Itemtype}: {Scartati} di {Totale} elementi rifiutati da GLPI.",
                itemtype, scartati, risultati.Count);
        }

        return risultati;
    }

    /// <inheritdoc />
    public async Task<bool> UpdateAssetAsync(
        string itemtype,
        AssetInput input,
        CancellationToken cancellationToken = default)
    {
        // A null, zero or negative id throws before any request, because the id travels inside the
        // input body rather than in the path.
        if (input.Id is null or <= 0)
        {
            throw new ArgumentException("L'aggiornamento richiede l'id dell'asset.", nameof(input));
        }

        // The response is discarded, so success means only that no GlpiApiException was raised.
        // That exception is logged with GLPI's raw body and turned into false, while any other
        // exception reaches the caller.
        try
        {
            await Client.PutAsync<AssetCreateRequest, object?>(
                Escape(itemtype),
                new AssetCreateRequest { Input = input },
                cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (GlpiApiException exception)
        {
            Logger.LogError(
                exception,
                "Aggiornamento di {Itemtype}/{Id} non riuscito: {Body}",
                itemtype, input.Id, exception.RawBody);
            return false;
        }
    }

    /// <inheritdoc />
    public Task<bool> UpdateStateAsync(
        string itemtype,
        int id,
        int stateId,
        CancellationToken cancellationToken = default)
        => UpdateAssetAsync(
            itemtype,
            new AssetInput { Id = id, StateId = stateId },
            cancellationToken);

    /// <inheritdoc />
    public Task<IReadOnlyList<AssetSearchResult>> SearchBySerialAsync(
        string itemtype,
        string serial,
        CancellationToken cancellationToken = default)
        => SearchByFieldAsync(itemtype, "serial", serial, cancellationToken);

    /// <inheritdoc />
    public Task<IReadOnlyList<AssetSearchResult>> SearchByOtherSerialAsync(
        string itemtype,
        string otherSerial,
        CancellationToken cancellationToken = default)
        => SearchByFieldAsync(itemtype, "otherserial", otherSerial, cancellationToken);

    /// <inheritdoc />
    public async Task<IReadOnlyList<AssetSearchResult>> SearchAcrossTypesAsync(
        IEnumerable<string> itemtypes,
        string code,
        CancellationToken cancellationToken = default)
    {
        // La ricerca per seriale su un tipo che non ha quel campo (o non accetta
        // il searchtype) fa fallire l'intera query GLPI: si tenta per ciascun
        // tipo e l'eventuale errore viene registrato senza interrompere il resto.
        List<AssetSearchResult> results = new();
        foreach (string itemtype in itemtypes)
        {
            // Each search runs inside its own fallback, so a type whose query fails contributes an
            // empty list instead of aborting the remaining types; a type without the serial or
            // otherserial searchoption is logged and skipped.
            IReadOnlyList<AssetSearchResult> bySerial;
            IReadOnlyList<AssetSearchResult> byOtherSerial;
            try
            {
                // Both searches get an empty array as their fallback value. Both run for the same
                // code even when the serial search already found matches.
                bySerial = await OrFallbackAsync(
                        () => SearchBySerialAsync(itemtype, code, cancellationToken),
                        Array.Empty<AssetSearchResult>(),
                        $"Ricerca per seriale su {itemtype}")
                    .ConfigureAwait(false);

                byOtherSerial = await OrFallbackAsync(
                        () => SearchByOtherSerialAsync(itemtype, code, cancellationToken),
                        Array.Empty<AssetSearchResult>(),
                        $"Ricerca per numero di inventario su {itemtype}")
                    .ConfigureAwait(false);
            }
            catch (GlpiSearchOptionNotFoundException exception)
            {
                // The whole type is dropped: a serial result already obtained for it is lost too,
                // because continue skips both AddRange calls.
                Logger.LogWarning(exception, "Ricerca per seriale su {Itemtype} saltata: searchoption mancante.", itemtype);
                continue;
            }

            results.AddRange(bySerial);
            // Inventory-number matches whose Id already appears among this type's serial matches
            // are skipped. With serial ids {5} and inventory ids {5, 9}, only 9 is added. Results
            // from different types are never compared, so equal ids across types all stay.
            results.AddRange(byOtherSerial.Where(x => bySerial.All(y => y.Id != x.Id)));
        }

        return results;
    }

    /// <inheritdoc />
    public Task<GLPIGenericResponseModel?> LinkToTicketAsync(
        string itemtype,
        int itemId,
        int ticketId,
        CancellationToken cancellationToken = default)
    {
        // itemtype goes into the request body as plain text, so it is not escaped here, unlike the
        // path-based calls.
        ItemTicketCreateRequest request = new()
        {
            Input = new ItemTicketInput
            {
                ItemType = itemtype,
                ItemId = itemId,
                TicketId = ticketId,
            },
        };

        return Client.PostAsync<ItemTicketCreateRequest, GLPIGenericResponseModel?>(
            "Item_Ticket",
            request,
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ItemTicketModel>> GetTicketItemsAsync(
        int ticketId,
        CancellationToken cancellationToken = default)
    {
        // A null body yields an empty list, so callers never receive null.
        return await Client.GetAsync<List<ItemTicketModel>>(
                $"Ticket/{ticketId}/Item_Ticket",
                cancellationToken)
            .ConfigureAwait(false) ?? new List<ItemTicketModel>();
    }

    /// <summary>
    /// Cerca su un tipo inventario eseguendo l'operatore <c>equals</c> sul
    /// campo indicato, restituendo id, nome e i due seriali standard.
    /// </summary>
    private async Task<IReadOnlyList<AssetSearchResult>> SearchByFieldAsync(
        string itemtype,
        string fieldName,
        string value,
        CancellationToken cancellationToken)
    {
        // A null, empty or blank value returns an empty list before any catalog lookup or HTTP
        // call.
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<AssetSearchResult>();
        }

        // Three lookups per search: the filter field plus the serial and otherserial columns,
        // which are displayed so ReadRows can fill both serials. When fieldName is "serial", the
        // filter id and serialId are the same option.
        int fieldId = await _catalog
            .GetIdAsync(itemtype, fieldName, cancellationToken)
            .ConfigureAwait(false);
        int serialId = await _catalog
            .GetIdAsync(itemtype, "serial", cancellationToken)
            .ConfigureAwait(false);
        int otherSerialId = await _catalog
            .GetIdAsync(itemtype, "otherserial", cancellationToken)
            .ConfigureAwait(false);

        // The value is trimmed and matched with equals. Id and name use the fixed constants, and
        // the range 0 to 50 bounds the rows requested.
        string url = GlpiSearchQuery.For(itemtype)
            .Where(fieldId, SearchType.Equals, value.Trim())
            .Display(FieldId, FieldName, serialId, otherSerialId)
            .Range(0, 50)
            .Build();

        // Read as a raw JsonElement because the row columns are keyed by searchoption id strings.
        JsonElement payload = await Client.GetAsync<JsonElement>(url, cancellationToken)
            .ConfigureAwait(false);
        return ReadRows(payload, itemtype, serialId, otherSerialId);
    }

    /// <summary>
    /// Estrae le righe del payload di <c>/search</c>. Le chiavi delle colonne
    /// sono gli id numerici in formato stringa ("2", "1", ...).
    /// </summary>
    private static IReadOnlyList<AssetSearchResult> ReadRows(
        JsonElement payload,
        string itemtype,
        int serialId,
        int otherSerialId)
    {
        // Anything but an object holding a "data" array yields an empty list rather than an error.
        if (payload.ValueKind != JsonValueKind.Object
            || !payload.TryGetProperty("data", out JsonElement data)
            || data.ValueKind != JsonValueKind.Array)
        {
            return Array.Empty<AssetSearchResult>();
        }

        List<AssetSearchResult> results = new();
        foreach (JsonElement row in data.EnumerateArray())
        {
            // Non-object rows are skipped. Missing columns in an object row give Id 0 and null
            // strings instead of dropping the row.
            if (row.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            results.Add(new AssetSearchResult(
                ItemType: itemtype,
                Id: ReadInt(row, FieldId),
                Name: ReadString(row, FieldName),
                Serial: ReadString(row, serialId),
                OtherSerial: ReadString(row, otherSerialId)));
        }

        return results;
    }

    /// <summary>
    /// Key 2 looks up the property "2". A JSON number is returned as is, a numeric string such as
    /// "42" is parsed to 42, and anything else, or a missing key, gives 0.
    /// </summary>
    private static int ReadInt(JsonElement row, int key)
        => row.TryGetProperty(key.ToString(), out JsonElement value)
            ? value.ValueKind switch
            {
                JsonValueKind.Number => value.GetInt32(),
                JsonValueKind.String when int.TryParse(value.GetString(), out int parsed) => parsed,
                _ => 0,
            }
            : 0;

    /// <summary>
    /// Only JSON strings are returned. A missing key, a null or a numeric value gives null.
    /// </summary>
    private static string? ReadString(JsonElement row, int key)
        => row.TryGetProperty(key.ToString(), out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// Keeps the itemtype a single path segment; for example, a space becomes %20.
    /// </summary>
    private static string Escape(string itemtype) => Uri.EscapeDataString(itemtype);

    /// <inheritdoc />
    public async Task<int> ContaPerAnagraficaAsync(
        string itemtype,
        string uid,
        int voceId,
        CancellationToken cancellationToken = default)
    {
        // A blank itemtype or uid, or a voceId of 0 or below, returns 0 with no lookup or request.
        if (string.IsNullOrWhiteSpace(itemtype) || string.IsNullOrWhiteSpace(uid) || voceId <= 0)
        {
            return 0;
        }

        // FindAsync can return null, so an unknown uid is handled below as a logged warning.
        GlpiSearchOption? column = await _catalog
            .FindAsync(itemtype, uid, cancellationToken)
            .ConfigureAwait(false);
        if (column is null)
        {
            // La searchoption del campo agganciato non e' nel catalogo: il conteggio
            // non e' calcolabile.
            Logger.LogWarning(
                "Searchoption '{Uid}' non trovata su {Itemtype}: conteggio d'uso non disponibile.",
                uid, itemtype);
            return 0;
        }

        // The filter value is formatted with the invariant culture. The range 0 to 0 keeps the
        // rows requested to a minimum, since only the total is read.
        string url = GlpiSearchQuery.For(itemtype)
            .Where(column.Id, SearchType.Equals, voceId.ToString(CultureInfo.InvariantCulture))
            .Range(0, 0)
            .Build();

        JsonElement payload = await Client.GetAsync<JsonElement>(url, cancellationToken)
            .ConfigureAwait(false);
        // If the payload is not an object, or totalcount is missing or not an Int32, the result is
        // 0. That is indistinguishable from zero matches or an unknown uid.
        return payload.ValueKind == JsonValueKind.Object
            && payload.TryGetProperty("totalcount", out JsonElement total)
            && total.TryGetInt32(out int numero)
                ? numero
                : 0;
    }
}
