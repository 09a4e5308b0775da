namespace Landelin.Glpi.Client.Http;

/// <summary>
/// Nomi degli header HTTP obbligatori per ogni chiamata all'API REST GLPI; vengono
/// aggiunti dall'handler di pipeline (<see cref="GlpiSessionHandler"/>) su ogni richiesta
/// verso l'API GLPI.
/// </summary>
public static class GlpiHeaders
{
    /// <summary>Token applicazione, configurato in <c>GlpiOptions.AppToken</c>.</summary>
    public const string AppToken = "App-Token";

    /// <summary>Token sessione, ottenuto da <c>initSession</c>.</summary>
    public const string SessionToken = "Session-Token";
}
