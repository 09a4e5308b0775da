namespace Landelin.Glpi.Client.Search;

/// <summary>
/// Catalogo dei campi ricercabili (<c>listSearchOptions</c>), indicizzato per itemtype,
/// nome tecnico e chiave semantica.
/// </summary>
public interface IGlpiSearchOptionCatalog
{
    /// <summary>
    /// Lookups are cached per itemtype until Invalidate is called, so changes on the server are not
    /// seen before that.
    /// </summary>
    Task<IReadOnlyList<GlpiSearchOption>> GetAllAsync(string itemtype, CancellationToken cancellationToken = default);

    /// <summary>Cerca l'opzione di ricerca per nome tecnico o chiave semantica; <c>null</c> se non esiste.</summary>
    Task<GlpiSearchOption> FindAsync(string itemtype, string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// ID dell'opzione di ricerca per <paramref name="itemtype"/> e <paramref name="key"/>.
    /// Lancia <see cref="GlpiSearchOptionNotFoundException"/> se il campo non esiste: mai indovinare un ID.
    /// </summary>
    Task<int> GetIdAsync(string itemtype, string key, CancellationToken cancellationToken = default);

    /// <summary>Scarta la cache; se <paramref name="itemtype"/> è <c>null</c> scarta tutto il catalogo.</summary>
    void Invalidate(string itemtype = null);
}
