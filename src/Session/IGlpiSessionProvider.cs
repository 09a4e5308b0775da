namespace Landelin.Glpi.Client.Session;

/// <summary>
/// Gestisce il ciclo di vita del Session-Token GLPI: lazy init via initSession e refresh on 401.
/// </summary>
public interface IGlpiSessionProvider
{
    Task<string> GetTokenAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Drops the cached token so the next GetTokenAsync opens a fresh session.
    /// </summary>
    void Invalidate();

    /// <summary>
    /// Ends the session on the server side.
    /// </summary>
    Task KillAsync(CancellationToken cancellationToken = default);
}
