/*
 * Searches the ConsumableItem catalog in three ways and fills in picture data that the search
 * results lack. Each public search builds a query that matches the trimmed terms on the name field
 * and adds one extra filter. It then sorts by name, asks for the 0-1000 range and hands the query
 * to a shared step. That step runs the search, reads the full item list, and copies Pictures and
 * ItemType onto the search rows with the same Id.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Assets;
using Landelin.Glpi.Client.Models.Common;
using Landelin.Glpi.Client.Search;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services;

/// <summary>Catalogo cancelleria di GLPI ('ConsumableItem').</summary>
public sealed class GlpiCatalogService : GlpiServiceBase, IGlpiCatalogService
{
    private const string Itemtype = "ConsumableItem";
    private const int FieldName = 1;
    private const int FieldType = 4;
    private const int FieldMovable = 76688;

    public GlpiCatalogService(GlpiHttpClient client, ILogger<GlpiCatalogService> logger)
        : base(client, logger)
    {
    }

    public Task<SearchEntityResult<DevicesSearchModel>> SearchDevicesAsync(
        string terms, bool phoneService = false, CancellationToken cancellationToken = default)
    {
        // When phoneService is true, only items whose type field equals "3" are kept. When it is
        // false, those items are excluded, so the default search returns everything else.
        var type = phoneService ? SearchType.Equals : SearchType.NotEquals;
        var query = GlpiSearchQuery.For(Itemtype)
            .Where(FieldName, SearchType.Contains, terms?.Trim())
            .And(FieldType, type, "3")
            .Display(FieldName, 2, 44, 19, FieldType, 76690, 76689, 76695)
            .Range(0, 1000)
            .SortBy(FieldName, SortOrder.Asc)
            .WithUidColumns(true)
            .Build();
        return SearchAndEnrichAsync(query, cancellationToken);
    }

    /// <summary>Catalogo dei dispositivi marcati come spostabili.</summary>
    public Task<SearchEntityResult<DevicesSearchModel>> SearchMovableDevicesAsync(
        string terms, CancellationToken cancellationToken = default)
    {
        var query = GlpiSearchQuery.For(Itemtype)
            .Where(FieldName, SearchType.Contains, terms?.Trim())
            .And(FieldMovable, SearchType.Equals, "1")
            .Display(FieldName, 2, 44, 19, FieldType, 76695)
            .Range(0, 1000)
            .SortBy(FieldName, SortOrder.Asc)
            .WithUidColumns(true)
            .Build();

        return SearchAndEnrichAsync(query, cancellationToken);
    }

    public Task<SearchEntityResult<DevicesSearchModel>> SearchConsumablesAsync(
        string terms, CancellationToken cancellationToken = default)
    {
        var query = GlpiSearchQuery.For(Itemtype)
            .Where(FieldName, SearchType.Contains, terms?.Trim())
            .And(FieldType, SearchType.Contains, "Consumabili")
            .Display(FieldName, 2, 44, 19, FieldType, 76695)
            .Range(0, 1000)
            .SortBy(FieldName, SortOrder.Asc)
            .WithUidColumns(true)
            .Build();
        return SearchAndEnrichAsync(query, cancellationToken);
    }

    private async Task<SearchEntityResult<DevicesSearchModel>> SearchAndEnrichAsync(string query, CancellationToken cancellationToken)
    {
        // A null response becomes an empty result, so the enrichment below still runs.
        var result = await Client.GetAsync<SearchEntityResult<DevicesSearchModel>>(query, cancellationToken).ConfigureAwait(false)
            ?? new SearchEntityResult<DevicesSearchModel>();

        // Le immagini arrivano solo dalla lettura completa del catalogo.
        var all = await GetAllConsumableItemsAsync(cancellationToken).ConfigureAwait(false);
        // Each catalog item with pictures is looked up by Id among the search rows, and items that
        // are not in the results are skipped. For example, search rows 5 and 9 checked against
        // catalog items 9 and 12 with pictures update only row 9. The lookup is linear, so the
        // cost grows with rows times items.
        foreach (var item in all)
            if (!string.IsNullOrEmpty(item.Pictures))
            {
                var match = result.Data.FirstOrDefault(x => x.Id == item.Id);
                if (match is not null)
                {
                    match.Pictures = item.Pictures;
                    match.ItemType = item.ItemType;
                }
            }

        return result;
    }

    /// <summary>
    /// Reads only the 0-1000 range of items. The call is wrapped in OrFallbackAsync, which is given
    /// an empty array and a description as its other arguments.
    /// </summary>
    private Task<IReadOnlyList<DevicesSearchModel>> GetAllConsumableItemsAsync(CancellationToken cancellationToken) =>
        OrFallbackAsync<IReadOnlyList<DevicesSearchModel>>(async () =>
            await Client.GetAsync<List<DevicesSearchModel>>("ConsumableItem?range=0-1000", cancellationToken).ConfigureAwait(false)
            ?? new List<DevicesSearchModel>(),
            Array.Empty<DevicesSearchModel>(),
            "Lettura del catalogo ConsumableItem per le immagini");
}
