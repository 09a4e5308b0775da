using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Common;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Spina comune dei servizi GLPI:<br/>
/// - lettura tollerante con valore di ripiego;<br/>
/// - lettura paginata tramite <c>range</c>;<br/>
/// - creazione di un item generico.
/// </summary>
public abstract class GlpiServiceBase
{
    /// <summary>
    /// Both dependencies are kept as passed and exposed to subclasses.
    /// </summary>
    protected GlpiServiceBase(GlpiHttpClient client, ILogger logger)
    {
        Client = client;
        Logger = logger;
    }

    protected GlpiHttpClient Client { get; }
    protected ILogger Logger { get; }

    /// <summary>
    /// Esecuzione "best effort": se la chiamata a GLPI fallisce, il servizio prosegue
    /// restituendo il valore di ripiego invece di far saltare l'intera operazione.
    /// </summary>
    protected async Task<T?> OrFallbackAsync<T>(Func<Task<T?>> action, T? fallback, string operation)
    {
        // Only GlpiApiException is absorbed; cancellation and any other exception still propagate
        // to the caller.
        try
        {
            return await action().ConfigureAwait(false);
        }
        catch (GlpiApiException ex)
        {
            Logger.LogWarning(ex, "{Operation} non riuscita: si prosegue con il valore di ripiego.", operation);
            return fallback;
        }
    }

    /// <summary>Lettura a pagine finche' l'istanza non restituisce meno righe del previsto.</summary>
    protected async Task<List<T>> LeggiPaginatoAsync<T>(string relativeUri, int ampiezzaPagina, int pagineMassime, string operazione, CancellationToken cancellationToken)
    {
        // Keeps an existing query string intact: "Line?x=1" gets "&range=", "Line" gets "?range=".
        var separatore = relativeUri.Contains('?', StringComparison.Ordinal) ? '&' : '?';
        var tutti = new List<T>();
        for (var pagina = 0; pagina < pagineMassime; pagina++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Inclusive bounds: with a page size of 200, page 0 asks for 0-199 and page 1 for
            // 200-399.
            var da = pagina * ampiezzaPagina;
            var a = da + ampiezzaPagina - 1;
            // A failed page becomes null through the fallback, so the loop stops and returns the
            // pages already read instead of throwing.
            var blocco = await OrFallbackAsync(() => Client.GetAsync<List<T>>($"{relativeUri}{separatore}range={da}-{a}", cancellationToken), null!, $"{operazione} {da}-{a}").ConfigureAwait(false);
            if (blocco is null or { Count: 0 }) break;
            tutti.AddRange(blocco);
            // A short page means the end of the list; the page cap bounds the total, e.g. 50 pages
            // of 200 give at most 10000 items.
            if (blocco.Count < ampiezzaPagina) break;
        }
        return tutti;
    }

    /// <summary>
    /// Creazione di un item generico: incarta l'input nel campo <c>input</c> di GLPI
    /// e restituisce la risposta con l'identificativo assegnato. Condivisa da tutti i service.
    /// </summary>
    protected async Task<GLPIGenericResponseModel?> CreaAsync<TInput>(string itemtype, TInput input, string operazione, CancellationToken cancellationToken)
    {
        // The item type is trimmed and escaped before it becomes the request path.
        var risposta = await Client.PostAsync<GlpiInputEnvelope<TInput>, GLPIGenericResponseModel>(GlpiHttpClient.Escape(itemtype.Trim()), new GlpiInputEnvelope<TInput>(input), cancellationToken).ConfigureAwait(false);
        // A missing response or a non-positive id is only logged; the caller still gets the
        // response and must check Id itself.
        if (risposta is null or { Id: <= 0 })
            Logger.LogWarning("{Operazione}: GLPI non ha restituito un identificativo. {Messaggio}", operazione, risposta?.Message);
        return risposta;
    }
}
