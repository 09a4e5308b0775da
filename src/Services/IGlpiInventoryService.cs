using Landelin.Glpi.Client.Models.Inventory;
using Landelin.Glpi.Client.Models.Common;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// CMDB generico GLPI: Computer, Phone, Peripheral.
/// </summary>
public interface IGlpiInventoryService
{
    /// <summary>
    /// Legge un item GLPI. <paramref name="itemtype"/> prende i valori di
    /// <see cref="GlpiItemType"/> (<see cref="GlpiItemType.Computer"/>, <see cref="GlpiItemType.Phone"/>,
    /// <see cref="GlpiItemType.Peripheral"/>).
    /// </summary>
    Task<AssetModel> GetAssetAsync(string itemtype, int id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Crea un item GLPI (POST /{itemtype}). <paramref name="itemtype"/> prende i valori di
    /// <see cref="GlpiItemType"/> (<see cref="GlpiItemType.Computer"/>, <see cref="GlpiItemType.Phone"/>,
    /// <see cref="GlpiItemType.Peripheral"/>).
    /// </summary>
    Task<GLPIGenericResponseModel> CreateAssetAsync(string itemtype, AssetInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Crea più item GLPI nel medesimo <c>itemtype</c>, uno per ogni elemento di
    /// <paramref name="inputs"/>.
    /// </summary>
    Task<IReadOnlyList<GLPIGenericResponseModel>> CreateAssetsAsync(
        string itemtype, IReadOnlyList<AssetInput> inputs, CancellationToken cancellationToken = default);

    /// <summary>
    /// Aggiorna un item GLPI (PUT /{itemtype}).
    /// </summary>
    /// <returns><c>true</c> se GLPI ha confermato l'aggiornamento, <c>false</c> altrimenti.</returns>
    Task<bool> UpdateAssetAsync(string itemtype, AssetInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Imposta lo stato dell'item GLPI.
    /// </summary>
    /// <returns><c>true</c> se GLPI ha confermato l'aggiornamento, <c>false</c> altrimenti.</returns>
    Task<bool> UpdateStateAsync(string itemtype, int id, int stateId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cerca asset corrispondenti esattamente a un numero di serie (<c>serial</c>).
    /// </summary>
    Task<IReadOnlyList<AssetSearchResult>> SearchBySerialAsync(
        string itemtype, string serial, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cerca asset per numero di inventario (<c>otherserial</c>).
    /// </summary>
    Task<IReadOnlyList<AssetSearchResult>> SearchByOtherSerialAsync(
        string itemtype, string otherSerial, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ricerca su più tipi di asset GLPI per individuare quale tipo detiene l'asset
    /// con il codice indicato.
    /// </summary>
    /// <param name="itemtypes">Tipi da interrogare, in ordine di preferenza.</param>
    Task<IReadOnlyList<AssetSearchResult>> SearchAcrossTypesAsync(
        IEnumerable<string> itemtypes, string code, CancellationToken cancellationToken = default);

    /// <summary>
    /// Collega l'item GLPI al ticket come elemento interessato
    /// (<c>Item_Ticket</c>).
    /// </summary>
    Task<GLPIGenericResponseModel> LinkToTicketAsync(string itemtype, int itemId, int ticketId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Elementi collegati al ticket (<c>Item_Ticket</c>).
    /// </summary>
    Task<IReadOnlyList<ItemTicketModel>> GetTicketItemsAsync(int ticketId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Conta gli item GLPI del tipo <paramref name="itemtype"/> riferiti all'anagrafica indicata.
    /// </summary>
    Task<int> ContaPerAnagraficaAsync(string itemtype, string uid, int voceId, CancellationToken cancellationToken = default);
}
