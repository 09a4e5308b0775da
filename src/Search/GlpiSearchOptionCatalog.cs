using System.Collections.Concurrent;
using System.Text.Json;
using Landelin.Glpi.Client.Http;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Search;

/// <summary>
/// Implementazione con cache per istanza.
///
/// Le searchoption si leggono dall'output di <c>listSearchOptions/{itemtype}</c>, che è filtrato
/// dai permessi del profilo in uso.
///
/// La cache vive nell'istanza: la classe va tenuta come singleton,
/// altrimenti la cache verrebbe ricaricata a ogni richiesta.
/// </summary>
public sealed class GlpiSearchOptionCatalog : IGlpiSearchOptionCatalog
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<GlpiSearchOptionCatalog> _logger;

    /// <summary>
    /// Cache per itemtype basata su <c>Lazy{Task}</c>: se il caricamento fallisce, la voce viene rimossa
    /// in <see cref="AwaitAndEvictOnFailureAsync"/>.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task<IReadOnlyList<GlpiSearchOption>>>> _cache =
        new(StringComparer.OrdinalIgnoreCase);

    public GlpiSearchOptionCatalog(
        IHttpClientFactory httpClientFactory,
        ILogger<GlpiSearchOptionCatalog> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public Task<IReadOnlyList<GlpiSearchOption>> GetAllAsync(
        string itemtype,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(itemtype))
        {
            throw new ArgumentException("L'itemtype e' obbligatorio.", nameof(itemtype));
        }

        // The Lazy makes concurrent callers for the same itemtype share one load instead of each
        // starting a request; the key is matched case-insensitively. The shared load runs on no
        // caller's token: each caller stops waiting on its own.
        var entry = _cache.GetOrAdd(
            itemtype,
            key => new Lazy<Task<IReadOnlyList<GlpiSearchOption>>>(
                () => LoadAsync(key, CancellationToken.None)));

        // Failures are not cached: the entry is dropped so the next call retries the load.
        return AwaitAndEvictOnFailureAsync(itemtype, entry, cancellationToken);
    }

    public async Task<GlpiSearchOption?> FindAsync(
        string itemtype,
        string key,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("La chiave di ricerca e' obbligatoria.", nameof(key));
        }

        // Each step scans the whole list before falling back, so an exact uid anywhere wins over a
        // field or suffix match earlier in the list.
        var options = await GetAllAsync(itemtype, cancellationToken).ConfigureAwait(false);

        // Ordine deliberato: uid > field > suffisso dell'uid > name.
        // Il suffisso viene dopo uid e field perché può essere ambiguo.
        return options.FirstOrDefault(o => Matches(o.Uid, key))
            ?? options.FirstOrDefault(o => Matches(o.Field, key))
            ?? options.FirstOrDefault(o => UidSuffixMatches(o.Uid, key))
            ?? options.FirstOrDefault(o => Matches(o.Name, key));
    }

    public async Task<int> GetIdAsync(
        string itemtype,
        string key,
        CancellationToken cancellationToken = default)
    {
        var option = await FindAsync(itemtype, key, cancellationToken).ConfigureAwait(false);

        // Null from FindAsync becomes an exception here, so callers get either a valid id or a
        // message naming itemtype and key.
        return option?.Id ?? throw new GlpiSearchOptionNotFoundException(itemtype, key);
    }

    /// <summary>
    /// Passing null clears every itemtype; otherwise only that key is dropped, and a load already
    /// awaited by other callers still completes for them.
    /// </summary>
    public void Invalidate(string? itemtype = null)
    {
        if (itemtype is null)
        {
            _cache.Clear();
            _logger.LogInformation("Catalogo delle searchoption svuotato.");
            return;
        }

        _cache.TryRemove(itemtype, out _);
        _logger.LogInformation("Searchoption di {Itemtype} rimosse dalla cache.", itemtype);
    }

    /// <summary>
    /// Every caller, not just the one that created the entry, goes through this, so any observer of
    /// a failed load removes it; a caller that stops waiting on its own token leaves the load to the
    /// others.
    /// </summary>
    private async Task<IReadOnlyList<GlpiSearchOption>> AwaitAndEvictOnFailureAsync(
        string itemtype,
        Lazy<Task<IReadOnlyList<GlpiSearchOption>>> entry,
        CancellationToken cancellationToken)
    {
        try
        {
            return await entry.Value.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch when (entry.Value.IsFaulted || entry.Value.IsCanceled)
        {
            // Solo se la voce è ancora quella che ha fallito: senza il controllo sul valore
            // si rischierebbe di togliere una voce ricaricata nel frattempo da un'altra chiamata.
            _cache.TryRemove(new KeyValuePair<string, Lazy<Task<IReadOnlyList<GlpiSearchOption>>>>(
                itemtype, entry));

            throw;
        }
    }

    private async Task<IReadOnlyList<GlpiSearchOption>> LoadAsync(
        string itemtype,
        CancellationToken cancellationToken)
    {
        // Uses the named "glpi" client, so base address and auth come from its registration.
        var client = new GlpiHttpClient(_httpClientFactory.CreateClient(GlpiClientNames.Api));

        var payload = await client
            .GetAsync<JsonElement>("listSearchOptions/" + Uri.EscapeDataString(itemtype), cancellationToken)
            .ConfigureAwait(false);

        var options = Parse(payload);

        _logger.LogInformation(
            "Caricate {Count} searchoption per {Itemtype}.",
            options.Count,
            itemtype);

        return options;
    }

    /// <summary>
    /// <c>listSearchOptions</c> restituisce un oggetto con chiave = id della searchoption.
    /// Ogni elemento contiene <c>name</c>, <c>uid</c>, <c>table</c>, <c>field</c> ed eventualmente <c>datatype</c>.
    /// </summary>
    private static IReadOnlyList<GlpiSearchOption> Parse(JsonElement payload)
    {
        // A non-object payload yields an empty list, which is cached like a real result until
        // invalidated.
        if (payload.ValueKind != JsonValueKind.Object)
        {
            return Array.Empty<GlpiSearchOption>();
        }

        var options = new List<GlpiSearchOption>();

        foreach (var property in payload.EnumerateObject())
        {
            if (property.Value.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            // Only numeric keys become options; non-object values and non-numeric keys are
            // skipped.
            if (!int.TryParse(property.Name, out var id))
            {
                continue;
            }

            options.Add(new GlpiSearchOption(
                id,
                ReadString(property.Value, "name") ?? property.Name,
                ReadString(property.Value, "uid"),
                ReadString(property.Value, "table"),
                ReadString(property.Value, "field"),
                ReadString(property.Value, "datatype")));
        }

        return options;
    }

    private static string? ReadString(JsonElement element, string propertyName)
    {
        // Non-string values such as numbers or null read as null rather than throwing.
        return element.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    private static bool Matches(string? candidate, string key)
    {
        return candidate is not null && string.Equals(candidate, key, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Confronta il suffisso dell'uid (tutto dopo l'ultimo punto).
    /// </summary>
    private static bool UidSuffixMatches(string? uid, string key)
    {
        if (uid is null)
        {
            return false;
        }

        // With uid "Computer.Plugin.serial" the suffix is "serial"; a uid with no dot never
        // matches.
        var separator = uid.LastIndexOf('.');

        return separator >= 0 && string.Equals(uid[(separator + 1)..], key, StringComparison.OrdinalIgnoreCase);
    }
}
