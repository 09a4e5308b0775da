namespace Landelin.Glpi.Client;

/// <summary>
/// Nomi dei client HTTP nominali registrati da
/// <c>GlpiServiceCollectionExtensions</c>.
/// </summary>
public static class GlpiClientNames
{
    /// <summary>Client puntato all'API REST GLPI (<c>GlpiOptions.ApiBaseUrl</c>).</summary>
    public const string Api = "glpi";

    /// <summary>
    /// Client per le chiamate a <c>GlpiOptions.InitEndpoint</c> (con Basic Auth), usate da
    /// <c>GlpiSessionProvider</c> per ottenere il <c>Session-Token</c>.
    /// </summary>
    public const string Session = "glpi-session";
}
