/*
 * Reads GLPI dropdown data over GlpiHttpClient: fixed-range lists of locations and entities,
 * paginated or name-filtered dropdown items, item creation, and search-API queries built with
 * GlpiSearchQuery. ITIL categories are read in two steps. The plain list is read first, then one
 * search runs per flag field for the value "1", and each search's ids are matched back onto the
 * list to set the matching boolean. The home-category, printer and per-flag searches go through
 * OrFallbackAsync with a fallback value and a description. The entity search and the plain list
 * reads return the client result directly.
 */
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Common;
using Landelin.Glpi.Client.Models.Dropdowns;
using Landelin.Glpi.Client.Models.Users;
using Landelin.Glpi.Client.Search;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services;

public sealed class GlpiDropdownService : GlpiServiceBase, IGlpiDropdownService
{
    /// <summary>
    /// Search field number matched against "1" in SearchCategoriesByFlagAsync; its matching ids set
    /// MandatoryCf on the categories returned by GetITILCategoriesAsync.
    /// </summary>
    private const int FieldMandatoryCf = 76678;

    /// <summary>Flag: richiede approvazione tecnica.</summary>
    private const int FieldNeedTechnicalApprovance = 76679;

    /// <summary>Flag: richiede validazione del responsabile.</summary>
    private const int FieldRequireManagerValidation = 76694;

    /// <summary>Flag: la categoria compare in home.</summary>
    private const int FieldHomeVisibility = 76676;

    /// <summary>Id della categoria (campo 2 del search).</summary>
    private const int FieldCategoryId = 2;

    public GlpiDropdownService(GlpiHttpClient client, ILogger<GlpiDropdownService> logger)
        : base(client, logger)
    {
    }

    /// <summary>
    /// Reads only what the fixed range 0-500 returns, in a single request.
    /// </summary>
    public Task<List<LocationsModel>?> GetLocationsAsync(CancellationToken cancellationToken = default)
        => Client.GetAsync<List<LocationsModel>>("location?range=0-500", cancellationToken);

    public async Task<IReadOnlyList<VoceAnagraficaModel>> GetDropdownAsync(string itemtype, CancellationToken cancellationToken = default)
    {
        // A blank itemtype returns an empty list without any request.
        if (string.IsNullOrWhiteSpace(itemtype))
        {
            return [];
        }

        // The trimmed itemtype is URL-escaped to form the path. The values 200 and 50 sit in the
        // same positions that GlpiGroupService fills with its page-size and page-limit constants,
        // and the itemtype goes into the description.
        return await LeggiPaginatoAsync<VoceAnagraficaModel>(
                Uri.EscapeDataString(itemtype.Trim()), 200, 50,
                $"Anagrafica {itemtype}", cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Cerca una voce di anagrafica per nome tramite il filtro <c>searchText[name]</c>, e tra
    /// i risultati restituisce quella il cui nome coincide con quello cercato.
    /// </summary>
    public async Task<VoceAnagraficaModel?> FindDropdownByNameAsync(string itemtype, string name,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(itemtype) || string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        // The trimmed name is both the searchText[name] filter and the value compared afterwards;
        // the server filter with range 0-99 only narrows the rows, and the final choice is made
        // client-side.
        var cercato = name.Trim();
        var trovati = await Client.GetAsync<List<VoceAnagraficaModel>>(
                $"{GlpiHttpClient.Escape(itemtype.Trim())}?" +
                $"searchText[name]={GlpiHttpClient.Escape(cercato)}&range=0-99",
                cancellationToken).ConfigureAwait(false);

        // Returns null when the request yields null or when no item passes
        // NomeCanonico.Coincidono; when several items pass, the first in server order wins.
        return trovati?.FirstOrDefault(v => NomeCanonico.Coincidono(v.Name, cercato));
    }

    public Task<GLPIGenericResponseModel?> CreateDropdownAsync(string itemtype, VoceAnagraficaInput input,
        CancellationToken cancellationToken = default)
    {
        // Validation throws before any request: ArgumentException for a blank itemtype or name,
        // ArgumentNullException for a null input. Unlike the read methods, itemtype is passed to
        // CreaAsync untrimmed.
        ArgumentException.ThrowIfNullOrWhiteSpace(itemtype);
        ArgumentNullException.ThrowIfNull(input);
        ArgumentException.ThrowIfNullOrWhiteSpace(input.Name);

        return CreaAsync(itemtype, input, $"Creazione voce {itemtype} '{input.Name}'", cancellationToken);
    }

    public async Task<List<ITILCategoryModel>?> GetITILCategoriesAsync(CancellationToken cancellationToken = default)
    {
        // Reads the category list with range 0-500; if that read yields null, the method returns
        // null without running the flag searches.
        var categories = await Client.GetAsync<List<ITILCategoryModel>>("itilcategory?range=0-500", cancellationToken)
            .ConfigureAwait(false);

        if (categories is null)
        {
            return null;
        }

        // Si filtra per il valore positivo "1" e si abbinano i risultati per id.
        var mandatoryCf = await SearchCategoriesByFlagAsync(FieldMandatoryCf, cancellationToken).ConfigureAwait(false);
        var technical = await SearchCategoriesByFlagAsync(FieldNeedTechnicalApprovance, cancellationToken).ConfigureAwait(false);
        var manager = await SearchCategoriesByFlagAsync(FieldRequireManagerValidation, cancellationToken).ConfigureAwait(false);

        // The three searches run one after another, and Apply only ever sets flags to true, so a
        // category missing from a search keeps its deserialized value. For example, if the
        // technical search returns ids 5 and 9 and the list holds 3, 5 and 8, only category 5 gets
        // NeedTechnicalApprovance set, and id 9 is ignored.
        Apply(categories, mandatoryCf, c => c.MandatoryCf = true);
        Apply(categories, technical, c => c.NeedTechnicalApprovance = true);
        Apply(categories, manager, c => c.RequireManagerValidation = true);

        return categories;
    }

    public Task<List<ITILCategoryModelSearch>?> GetHomeITILCategoriesAsync(CancellationToken cancellationToken = default)
    {
        // Filters on the home-visibility field equal to "1", displays that field, the category id
        // and the other listed columns, sorts by field 14 ascending and caps at range 0-500.
        var query = GlpiSearchQuery.For("itilcategory")
            .Where(FieldHomeVisibility, SearchType.Equals, "1")
            .Display(FieldHomeVisibility, 76677, 76682, FieldCategoryId,
                76683, 76685, 76691)
            .Range(0, 500)
            .SortBy(14, SortOrder.Asc)
            .Build();

        // Unwraps Data from the search result; null is passed as the fallback, and a null search
        // result also yields null.
        return OrFallbackAsync(async () => (await Client.GetAsync<SearchEntityResult<ITILCategoryModelSearch>>(query, cancellationToken)
                .ConfigureAwait(false))?.Data,
            null, "Lettura delle categorie visibili in home");
    }

    public Task<List<EntityModel>?> GetEntitiesAsync(CancellationToken cancellationToken = default)
        => Client.GetAsync<List<EntityModel>>("entity?range=0-1000", cancellationToken);

    /// <summary>
    /// Ricerca le entità con <see cref="SearchType.Contains"/> e recupera anche gli uid.
    /// </summary>
    public Task<SearchEntityResult<EntitySearchModel>?> SearchEntitiesAsync(string? terms,
        CancellationToken cancellationToken = default)
    {
        // Terms are trimmed; the search is capped at 20 rows sorted by field 14 ascending, with
        // WithUidColumns enabled.
        var query = GlpiSearchQuery.For("entity")
            .Where(14, SearchType.Contains, terms?.Trim())
            .Display(2)
            .Range(0, 20)
            .SortBy(14, SortOrder.Asc)
            .WithUidColumns(true)
            .Build();

        // No fallback wrapper here: the client result, null included, is returned as is.
        return Client.GetAsync<SearchEntityResult<EntitySearchModel>>(query, cancellationToken);
    }

    public Task<List<EntityModel>?> GetDropdownMacroCategoriesAsync(CancellationToken cancellationToken = default)
        => Client.GetAsync<List<EntityModel>>("PluginFieldsMacrocategoriafieldDropdown", cancellationToken);

    public Task<List<EntityModel>?> GetDropdownCriticalAreasAsync(CancellationToken cancellationToken = default)
        => Client.GetAsync<List<EntityModel>>("PluginFieldsAreacriticafieldDropdown", cancellationToken);

    /// <summary>
    /// Ricerca dei modelli di stampante con <see cref="SearchType.Contains"/>, uid compresi.
    /// </summary>
    public Task<SearchEntityResult<PrinterModel>?> SearchPrinterModelAsync(string? terms,
        CancellationToken cancellationToken = default)
    {
        // Unlike the entity search, terms are not trimmed, and the range is 0-1000.
        var query = GlpiSearchQuery.For("PrinterModel")
            .Where(1, SearchType.Contains, terms)
            .Display(1, 2, 3, 4, 76693)
            .Range(0, 1000)
            .SortBy(1, SortOrder.Asc)
            .WithUidColumns(true)
            .Build();

        // The fallback is a new empty SearchEntityResult rather than null.
        return OrFallbackAsync(() => Client.GetAsync<SearchEntityResult<PrinterModel>>(query, cancellationToken),
            new SearchEntityResult<PrinterModel>(), "Ricerca dei modelli di stampante");
    }

    /// <summary>
    /// Displays the flag field together with FieldCategoryId so the rows include the category id
    /// column that Apply matches on through Id.
    /// </summary>
    private Task<SearchEntityResult<ITILCategoryModelSearch>?> SearchCategoriesByFlagAsync(int field, CancellationToken cancellationToken)
    {
        var query = GlpiSearchQuery.For("itilcategory")
            .Where(field, SearchType.Equals, "1")
            .Display(field, FieldCategoryId)
            .Range(0, 500)
            .SortBy(14, SortOrder.Asc)
            .Build();

        // An empty SearchEntityResult is the fallback, which Apply treats as no matches.
        return OrFallbackAsync(() => Client.GetAsync<SearchEntityResult<ITILCategoryModelSearch>>(query, cancellationToken),
            new SearchEntityResult<ITILCategoryModelSearch>(), $"Ricerca delle categorie con il flag {field}");
    }

    /// <summary>
    /// Does a linear lookup per match, so cost grows with matches times categories; with duplicate
    /// category ids only the first one gets flagged.
    /// </summary>
    private static void Apply(List<ITILCategoryModel> categories, SearchEntityResult<ITILCategoryModelSearch>? matches,
        Action<ITILCategoryModel> setFlag)
    {
        // A null result or null Data iterates an empty sequence, leaving every category unchanged.
        foreach (var match in matches?.Data ?? [])
        {
            var category = categories.FirstOrDefault(c => c.Id == match.Id);
            if (category is not null)
            {
                setFlag(category);
            }
        }
    }
}
