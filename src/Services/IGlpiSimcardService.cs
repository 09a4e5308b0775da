using Landelin.Glpi.Client.Models.Inventory;
using Landelin.Glpi.Client.Models.Common;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Device SIM: la risorsa SIM come asset del core GLPI, le linee telefoniche,
/// il collegamento a un item informatico e il catalogo dei modelli di scheda SIM.
/// </summary>
public interface IGlpiSimcardService
{
    /// <summary>
    /// Simcard collegate a un item informatico (<c>Item_DeviceSimcard</c>).
    /// </summary>
    Task<IReadOnlyList<SimcardModel>> GetForItemAsync(
        string itemtype, int itemId, CancellationToken cancellationToken = default);

    /// <summary>Legge una simcard per ID (solo campi sanificati, nessun secret).</summary>
    Task<SimcardModel> GetAsync(int simcardId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Legge i secret della simcard (PIN/PUK): servizio dedicato, mai il DTO principale
    /// di interrogazione.
    /// </summary>
    Task<SimcardSecrets> GetSecretsAsync(int simcardId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Crea la simcard e la collega a un item informatico.
    /// </summary>
    Task<GLPIGenericResponseModel> AttachAsync(SimcardInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Aggiorna una simcard; <c>true</c> se GLPI conferma l'aggiornamento.
    /// </summary>
    Task<bool> UpdateAsync(SimcardInput input, CancellationToken cancellationToken = default);

    /// <summary>Ricerca per ICCID esatto.</summary>
    Task<IReadOnlyList<SimcardModel>> SearchByIccidAsync(
        string iccid, CancellationToken cancellationToken = default);

    /// <summary>Linee telefoniche (<c>Line</c>).</summary>
    Task<IReadOnlyList<LineModel>> GetLinesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Linee telefoniche di un utente (<c>Line_User</c>).
    /// </summary>
    Task<IReadOnlyList<LineLookupResult>> GetLinesByUserAsync(
        int userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cerca una linea per numero chiamante (<c>caller_num</c>); <c>null</c> se non esiste.
    /// </summary>
    Task<LineModel> FindLineByNumberAsync(string callerNumber, CancellationToken cancellationToken = default);

    /// <summary>Crea una linea telefonica (<c>Line</c>).</summary>
    Task<GLPIGenericResponseModel> CreateLineAsync(LineInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Aggiorna una linea telefonica; <c>true</c> se GLPI conferma.
    /// </summary>
    Task<bool> UpdateLineAsync(LineInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Modelli di scheda SIM dal catalogo GLPI (<c>DeviceSimcard</c>).
    /// </summary>
    Task<IReadOnlyList<DeviceSimcardModel>> GetCatalogSimcardsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Modello di scheda SIM dal catalogo per designazione (1FF/2FF/3FF/4FF);
    /// <c>null</c> se assente.
    /// </summary>
    Task<DeviceSimcardModel> FindCatalogSimcardByDesignationAsync(
        string designation, CancellationToken cancellationToken = default);

    /// <summary>Simcard collegate a una linea.</summary>
    Task<IReadOnlyList<SimcardModel>> SearchByLineAsync(
        int lineId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Crea un modello di scheda SIM nel catalogo GLPI (<c>DeviceSimcard</c>).
    /// </summary>
    Task<GLPIGenericResponseModel> CreateCatalogSimcardAsync(
        DeviceSimcardInput input, CancellationToken cancellationToken = default);
}
