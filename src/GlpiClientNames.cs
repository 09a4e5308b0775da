namespace Landelin.Glpi.Client;

/// <summary>
/// Nomi dei client HTTP nominali registrati da
/// <c>ServiceCollectionExtensions</c>.
/// </summary>
public static class GlpiClientNames
{
    /// <summary>Client puntato all'API REST GLPI (<c>GlpiOptions.ApiUri</c>).</summary>
    public const string Api = "glpi";

    /// <summary>
    /// Client per le chiamate a <c>initSession</c> (con lo <c>user_token</c>), usate da
    /// <c>GlpiSessionProvider</c> per ottenere il <c>Session-Token</c>.
    /// </summary>
    public const string Session = "glpi-session";
}
