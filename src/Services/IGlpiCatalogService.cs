/*
 * Declares three free-text searches, over devices, movable devices and consumables. All three
 * return DevicesSearchModel rows wrapped in SearchEntityResult, so callers can handle every kind
 * through one code path.
 */
using Landelin.Glpi.Client.Models.Assets;
using Landelin.Glpi.Client.Models.Common;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Ricerche su cataloghi GLPI dei device: dispositivi, dispositivi spostabili e consumabili.
/// </summary>
public interface IGlpiCatalogService
{
    Task<SearchEntityResult<DevicesSearchModel>> SearchDevicesAsync(
        string terms, bool phoneService = false, CancellationToken cancellationToken = default);

    Task<SearchEntityResult<DevicesSearchModel>> SearchMovableDevicesAsync(
        string terms, CancellationToken cancellationToken = default);

    Task<SearchEntityResult<DevicesSearchModel>> SearchConsumablesAsync(
        string terms, CancellationToken cancellationToken = default);
}
