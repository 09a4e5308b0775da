/*
 * Declares reads of GLPI dropdown lists, locations, ITIL categories and entities, plus term
 * searches and creation of a dropdown entry. Return shapes differ: some calls give a mutable List,
 * others IReadOnlyList or a SearchEntityResult wrapper.
 */
using Landelin.Glpi.Client.Models.Dropdowns;
using Landelin.Glpi.Client.Models.Common;

namespace Landelin.Glpi.Client.Services;

public interface IGlpiDropdownService
{
    Task<List<LocationsModel>> GetLocationsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The itemtype is passed as a string, so one call serves any dropdown type.
    /// </summary>
    Task<IReadOnlyList<VoceAnagraficaModel>> GetDropdownAsync(string itemtype, CancellationToken cancellationToken = default);
    Task<VoceAnagraficaModel> FindDropdownByNameAsync(string itemtype, string name, CancellationToken cancellationToken = default);
    /// <summary>Crea una voce nel dropdown <paramref name="itemtype"/>.</summary>
    Task<GLPIGenericResponseModel> CreateDropdownAsync(string itemtype, VoceAnagraficaInput input, CancellationToken cancellationToken = default);
    Task<List<ITILCategoryModel>> GetITILCategoriesAsync(CancellationToken cancellationToken = default);
    Task<List<ITILCategoryModelSearch>> GetHomeITILCategoriesAsync(CancellationToken cancellationToken = default);
    Task<List<EntityModel>> GetEntitiesAsync(CancellationToken cancellationToken = default);
    Task<SearchEntityResult<EntitySearchModel>> SearchEntitiesAsync(string terms, CancellationToken cancellationToken = default);
    /// <summary>
    /// Macro categories and critical areas reuse EntityModel as their element type.
    /// </summary>
    Task<List<EntityModel>> GetDropdownMacroCategoriesAsync(CancellationToken cancellationToken = default);
    Task<List<EntityModel>> GetDropdownCriticalAreasAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Printer models come from a term search, not from a full list.
    /// </summary>
    Task<SearchEntityResult<PrinterModel>> SearchPrinterModelAsync(string terms, CancellationToken cancellationToken = default);
}
