using Landelin.Glpi.Client.Search;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Lettura e scrittura dei campi aggiuntivi (Plugin Fields) associati a un item GLPI,
/// tramite `PluginFieldsContainer` e la Search API.
/// </summary>
public interface IGlpiPluginFieldsService
{
    /// <summary>
    /// Opzioni di ricerca esposte dalla Search API per il container Plugin Fields
    /// di un dato tipo di item.
    /// </summary>
    Task<IReadOnlyList<GlpiSearchOption>> GetContainerFieldsAsync(
        string itemtype, CancellationToken cancellationToken = default);

    /// <summary>
    /// Legge i campi richiesti dal container Plugin Fields di un dato item GLPI.
    /// Le chiavi di ritorno corrispondono ai nomi di campo richiesti.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetFieldsAsync(
        string itemtype,
        int itemId,
        IEnumerable<string> fieldNames,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Scrive i campi aggiuntivi sul container Plugin Fields dell'item.
    /// </summary>
    Task<bool> SetFieldsAsync(
        string itemtype,
        int itemId,
        IReadOnlyDictionary<string, object> values,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Ritorna i nomi di campo attesi ma assenti nel container Plugin Fields
    /// di questa istanza GLPI. Sola lettura: non crea nulla.
    /// </summary>
    Task<IReadOnlyList<string>> FindMissingFieldsAsync(
        string itemtype,
        IEnumerable<string> expectedFieldNames,
        CancellationToken cancellationToken = default);

}
