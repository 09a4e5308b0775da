/*
 * Reads, searches, installs, creates and updates SIM cards and phone lines through the GLPI client
 * held by the base class. Single-item reads and searches call the client directly and let API
 * errors propagate, while whole-list reads go through LeggiPaginatoAsync, which logs a failing
 * page and stops there. Searches build a GlpiSearchQuery whose field ids come from the
 * search-option catalog when it knows them, then read the JSON "data" array either with the local
 * ReadRows or with RigheRicerca. Lookups by number, designation or line load the full paged list
 * on every call and filter it in memory.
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
/// Gestione delle SIM (<c>Item_DeviceSimcard</c>, <c>DeviceSimcard</c>) e delle linee telefoniche
/// (<c>Line</c>): lettura, ricerca per ICCID, installazione nel dispositivo ospite,
/// creazione dal catalogo e aggiornamento.
/// </summary>
public sealed class GlpiSimcardService : GlpiServiceBase, IGlpiSimcardService
{
    /// <summary>
    /// Used as the URL segment for per-item reads, POST, PUT, the paged list and the search query.
    /// </summary>
    private const string Itemtype = "Item_DeviceSimcard";
    /// <summary>
    /// Fallback search field when the catalog has no "serial" option; it is also the display column
    /// requested and the key ReadRows reads the serial from, so those two always agree.
    /// </summary>
    private const int FieldIccid = 10; // ICCID / seriale della scheda (Item_DeviceSimcard.serial).
    private const string UidIntestatario = "Line.User.name"; // Utente della linea.
    private const string UidTipologia = "Line.LineType.name"; // Tipologia della linea.
    private const string UidNumero = "Line.caller_num"; // Numero (caller_num) della linea.
    /// <summary>
    /// Requested as a display column and read back as the line id; rows whose value in this column
    /// is not above zero are dropped.
    /// </summary>
    private const int ColonnaId = 2;

    /// <summary>
    /// Resolves itemtype plus field or uid to search-option ids; a null result means the option is
    /// not available.
    /// </summary>
    private readonly IGlpiSearchOptionCatalog _catalog;

    public GlpiSimcardService(GlpiHttpClient client, IGlpiSearchOptionCatalog catalog, ILogger<GlpiSimcardService> logger)
        : base(client, logger) => _catalog = catalog;

    /// <inheritdoc />
    public async Task<IReadOnlyList<SimcardModel>> GetForItemAsync(string itemtype, int itemId, CancellationToken cancellationToken = default)
    {
        // The host itemtype is caller-supplied, so it is escaped; a null reply becomes an empty
        // list.
        var risultato = await Client.GetAsync<List<SimcardModel>>($"{Uri.EscapeDataString(itemtype)}/{itemId}/{Itemtype}", cancellationToken).ConfigureAwait(false);
        return risultato ?? [];
    }

    /// <inheritdoc />
    public Task<SimcardModel?> GetAsync(int simcardId, CancellationToken cancellationToken = default) =>
        Client.GetAsync<SimcardModel>($"{Itemtype}/{simcardId}", cancellationToken);

    /// <inheritdoc />
    public Task<SimcardSecrets?> GetSecretsAsync(int simcardId, CancellationToken cancellationToken = default) =>
        OrFallbackAsync<SimcardSecrets>(async () =>
        {
            // Read as raw JSON rather than SimcardModel so each code can be picked out; any
            // GlpiApiException is logged and turned into null by OrFallbackAsync.
            var payload = await Client.GetAsync<JsonElement>($"{Itemtype}/{simcardId}", cancellationToken).ConfigureAwait(false);
            if (payload.ValueKind != JsonValueKind.Object) return null;
            // ReadString yields null for an absent or non-string property, so a code returned as a
            // JSON number comes back null.
            return new SimcardSecrets(simcardId, ReadString(payload, "pin"), ReadString(payload, "pin2"), ReadString(payload, "puk"), ReadString(payload, "puk2"));
        }, null, $"Lettura dei codici riservati della SIM {simcardId}");

    /// <inheritdoc />
    public Task<GLPIGenericResponseModel?> AttachAsync(SimcardInput input, CancellationToken cancellationToken = default)
    {
        // Rejects before any request when the host itemtype is blank or the host id is missing or
        // not positive.
        if (string.IsNullOrWhiteSpace(input.ItemType) || input.ItemId is null or <= 0)
            throw new ArgumentException("L'installazione richiede itemtype e id del dispositivo ospite.", nameof(input));

        // Posted directly instead of through CreaAsync, so no warning is logged when GLPI returns
        // no id.
        return Client.PostAsync<SimcardCreateRequest, GLPIGenericResponseModel>(Itemtype, new SimcardCreateRequest { Input = input }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> UpdateAsync(SimcardInput input, CancellationToken cancellationToken = default)
    {
        // The PUT targets the collection path, so the SIM id can only travel inside the input
        // body.
        if (input.Id is null or <= 0) throw new ArgumentException("L'aggiornamento richiede l'id della SIM.", nameof(input));
        try
        {
            await Client.PutAsync<SimcardCreateRequest, object?>(Itemtype, new SimcardCreateRequest { Input = input }, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (GlpiApiException ex)
        {
            // An API failure is logged with the raw response body and reported as false; other
            // exceptions still propagate.
            Logger.LogError(ex, "Aggiornamento della SIM {Id} non riuscito: {Body}", input.Id, ex.RawBody);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<SimcardModel>> SearchByIccidAsync(string iccid, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(iccid)) return [];

        // Example: if the catalog has no "serial" option for Item_DeviceSimcard, the filter falls
        // back to field 10.
        var idIccid = (await _catalog.FindAsync(Itemtype, "serial", cancellationToken).ConfigureAwait(false))?.Id ?? FieldIccid;

        // Exact match on the trimmed ICCID, showing columns 1 and FieldIccid, limited to the range
        // 0 to 50.
        var query = GlpiSearchQuery.For(Itemtype)
            .Where(idIccid, SearchType.Equals, iccid.Trim())
            .Display(1, FieldIccid)
            .Range(0, 50)
            .Build();

        // No fallback here: an API error reaches the caller.
        var payload = await Client.GetAsync<JsonElement>(query, cancellationToken).ConfigureAwait(false);
        return ReadRows(payload);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<LineModel>> GetLinesAsync(CancellationToken cancellationToken = default) =>
        await LeggiPaginatoAsync<LineModel>("Line", 200, 50, "Lettura delle linee telefoniche", cancellationToken).ConfigureAwait(false);

    /// <inheritdoc />
    public async Task<IReadOnlyList<LineLookupResult>> GetLinesByUserAsync(int userId, CancellationToken cancellationToken = default)
    {
        if (userId <= 0) return [];

        // Senza la searchoption dell'intestatario non si puo' filtrare per utente.
        var intestatario = await _catalog.FindAsync("Line", UidIntestatario, cancellationToken).ConfigureAwait(false);
        // Without the owner option the query could not be restricted to the user, so an empty list
        // is returned instead of an unfiltered one.
        if (intestatario is null)
        {
            Logger.LogWarning("Ricerca delle linee per intestatario non disponibile: la searchoption {Uid} non e' visibile al service account.", UidIntestatario);
            return [];
        }

        // Type and number are optional columns; when either option is missing the matching field
        // of each result is null.
        var tipologia = await _catalog.FindAsync("Line", UidTipologia, cancellationToken).ConfigureAwait(false);
        var numero = await _catalog.FindAsync("Line", UidNumero, cancellationToken).ConfigureAwait(false);
        var colonne = new List<int> { ColonnaId };
        if (tipologia is not null) colonne.Add(tipologia.Id);
        if (numero is not null) colonne.Add(numero.Id);

        // The user id is formatted with the invariant culture so the filter value has no
        // culture-specific digits or separators.
        var query = GlpiSearchQuery.For("Line")
            .Where(intestatario.Id, SearchType.Equals, userId.ToString(CultureInfo.InvariantCulture))
            .Display(colonne.ToArray())
            .Range(0, 99)
            .Build();

        var payload = await Client.GetAsync<JsonElement>(query, cancellationToken).ConfigureAwait(false);
        var risultati = new List<LineLookupResult>();
        foreach (var riga in RigheRicerca.Righe(payload))
        {
            var id = RigheRicerca.LeggiInt(riga, ColonnaId);
            // Rows without a usable id in column ColonnaId are skipped.
            if (id <= 0) continue;
            risultati.Add(new LineLookupResult(id, numero is null ? null : RigheRicerca.LeggiStringa(riga, numero.Id), tipologia is null ? null : RigheRicerca.LeggiStringa(riga, tipologia.Id)));
        }
        return risultati;
    }

    /// <inheritdoc />
    public async Task<LineModel?> FindLineByNumberAsync(string callerNumber, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(callerNumber)) return null;
        var cercato = NomeCanonico.SoloCifre(callerNumber);
        // An input that normalizes to nothing returns null without loading any lines.
        if (cercato.Length == 0) return null;
        // Loads every line, up to 50 pages of 200 (10,000 rows), on each call.
        var linee = await GetLinesAsync(cancellationToken).ConfigureAwait(false);
        // Both the caller number and the name are compared after the same normalization; the first
        // match in list order wins.
        return linee.FirstOrDefault(l => NomeCanonico.SoloCifre(l.CallerNumber) == cercato || NomeCanonico.SoloCifre(l.Name) == cercato);
    }

    /// <inheritdoc />
    public Task<GLPIGenericResponseModel?> CreateLineAsync(LineInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        // A blank name throws before any request; CreaAsync wraps the input and logs a warning
        // when no id comes back.
        ArgumentException.ThrowIfNullOrWhiteSpace(input.Name);
        return CreaAsync("Line", input, $"Creazione linea '{input.Name}'", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> UpdateLineAsync(LineInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (input.Id is null or <= 0) throw new ArgumentException("L'aggiornamento richiede l'id della linea.", nameof(input));
        try
        {
            // Unlike the SIM update, the line is wrapped in GlpiInputEnvelope; the id is carried
            // in the body.
            await Client.PutAsync<GlpiInputEnvelope<LineInput>, object?>("Line", new GlpiInputEnvelope<LineInput>(input), cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (GlpiApiException ex)
        {
            Logger.LogError(ex, "Aggiornamento della linea {Id} non riuscito: {Body}", input.Id, ex.RawBody);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<DeviceSimcardModel>> GetCatalogSimcardsAsync(CancellationToken cancellationToken = default) =>
        await LeggiPaginatoAsync<DeviceSimcardModel>("DeviceSimcard", 200, 50, "Lettura del catalogo SIM", cancellationToken).ConfigureAwait(false);

    /// <inheritdoc />
    public async Task<DeviceSimcardModel?> FindCatalogSimcardByDesignationAsync(string designation, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(designation)) return null;
        // The whole catalog is read on each call and the first entry whose designation
        // NomeCanonico.Coincidono matches is returned.
        var catalogo = await GetCatalogSimcardsAsync(cancellationToken).ConfigureAwait(false);
        return catalogo.FirstOrDefault(c => NomeCanonico.Coincidono(c.Designation, designation));
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<SimcardModel>> SearchByLineAsync(int lineId, CancellationToken cancellationToken = default)
    {
        if (lineId <= 0) return [];

        // Si filtra dall'intero elenco Item_DeviceSimcard le SIM non eliminate collegate alla linea.
        var tutte = await LeggiPaginatoAsync<SimcardModel>(Itemtype, 200, 50, "Lettura delle SIM installate", cancellationToken).ConfigureAwait(false);
        // Only installed SIMs with IsDeleted equal to 0 and the given line id are kept.
        return tutte.Where(s => s.IsDeleted == 0 && s.LineId == lineId).ToList();
    }

    /// <inheritdoc />
    public Task<GLPIGenericResponseModel?> CreateCatalogSimcardAsync(DeviceSimcardInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentException.ThrowIfNullOrWhiteSpace(input.Designation);
        return CreaAsync("DeviceSimcard", input, $"Creazione SIM a catalogo '{input.Designation}'", cancellationToken);
    }

    /// <summary>
    /// Turns a search reply into SimcardModel rows, returning an empty list when the payload is not
    /// an object holding a "data" array.
    /// </summary>
    private static IReadOnlyList<SimcardModel> ReadRows(JsonElement payload)
    {
        if (payload.ValueKind != JsonValueKind.Object
            || !payload.TryGetProperty("data", out var data)
            || data.ValueKind != JsonValueKind.Array)
        {
            return [];
        }

        var result = new List<SimcardModel>();
        foreach (var row in data.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object) continue;
            // Cells are keyed by column id as a string: "1" becomes the Id and the FieldIccid key
            // becomes the Serial.
            result.Add(new SimcardModel { Id = ReadInt(row, "1"), Serial = ReadString(row, FieldIccid.ToString()) });
        }

        return result;
    }

    private static string? ReadString(JsonElement element, string property) =>
        element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>
    /// Returns 0 when the property is missing, is neither a number nor a string, or holds a string
    /// that does not parse as an int.
    /// </summary>
    private static int ReadInt(JsonElement element, string property)
    {
        if (!element.TryGetProperty(property, out var value)) return 0;
        return value.ValueKind switch
        {
            JsonValueKind.Number => value.GetInt32(),
            JsonValueKind.String when int.TryParse(value.GetString(), out var parsed) => parsed,
            _ => 0,
        };
    }
}
