using System.Collections.Concurrent;
using System.Net;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Landelin.Glpi.Client.Session;

namespace Landelin.Glpi.Client.Http;

/// <summary>
/// Handler di pipeline per i client GLPI: aggiunge <c>App-Token</c> e <c>Session-Token</c> a
/// ogni richiesta verso l'API GLPI e interviene in caso di <c>401 Unauthorized</c>.
/// </summary>
public sealed class GlpiSessionHandler : DelegatingHandler
{
    private readonly IGlpiSessionProvider _sessionProvider;
    private readonly IOptions<GlpiOptions> _options;
    private readonly ILogger<GlpiSessionHandler> _logger;

    public GlpiSessionHandler(
        IGlpiSessionProvider sessionProvider,
        IOptions<GlpiOptions> options,
        ILogger<GlpiSessionHandler> logger)
    {
        _sessionProvider = sessionProvider;
        _options = options;
        _logger = logger;
    }

    /// <summary>
    /// At most two sends per call: the original and one retry after a 401. A second 401 is returned
    /// to the caller as is.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // Bufferizza il corpo prima di qualsiasi decisione di retry: un
        // HttpRequestMessage non può essere riutilizzato dopo aver risposto
        // a una prima richiesta, quindi non si "ritrasmette" l'oggetto originale.
        var bufferedContent = await BufferContentAsync(request, cancellationToken).ConfigureAwait(false);

        await ApplyHeadersAsync(request, cancellationToken).ConfigureAwait(false);
        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

        if (response.StatusCode != HttpStatusCode.Unauthorized)
        {
            return response;
        }

        // La sessione potrebbe essere scaduta: si invalida il token presso il provider,
        // poi si riesegue la stessa richiesta logica una sola volta.
        _logger.LogWarning(
            "GLPI ha risposto 401 su '{RequestUri}': rinnovo la sessione e ritento una volta.",
            request.RequestUri);

        // The 401 response is disposed here because only the retry's response is handed back.
        response.Dispose();
        // Invalidating first makes the next GetTokenAsync fetch a fresh session instead of reusing
        // the rejected token.
        _sessionProvider.Invalidate();

        var retry = await CloneAsync(request, bufferedContent).ConfigureAwait(false);
        try
        {
            await ApplyHeadersAsync(retry, cancellationToken).ConfigureAwait(false);
            return await base.SendAsync(retry, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // The clone is disposed after its response is returned. The response stays owned by
            // the caller.
            retry.Dispose();
        }
    }

    private async Task ApplyHeadersAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var sessionToken = await _sessionProvider.GetTokenAsync(cancellationToken).ConfigureAwait(false);

        // Removing first prevents duplicate values when the headers are applied again to a cloned
        // request that copied the stale token.
        request.Headers.Remove(GlpiHeaders.AppToken);
        request.Headers.Remove(GlpiHeaders.SessionToken);
        request.Headers.Add(GlpiHeaders.AppToken, _options.Value.AppToken);
        request.Headers.Add(GlpiHeaders.SessionToken, sessionToken);
    }

    private static async Task<byte[]> BufferContentAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (request.Content == null)
        {
            return null;
        }

        // Reading the content here makes it available for the retry clone, since the original
        // message cannot be sent twice.
        return await request.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
    }

    private static Task<HttpRequestMessage> CloneAsync(HttpRequestMessage original, byte[] bufferedContent)
    {
        var clone = new HttpRequestMessage(original.Method, original.RequestUri)
        {
            Version = original.Version,
            VersionPolicy = original.VersionPolicy
        };

        if (bufferedContent != null)
        {
            var content = new ByteArrayContent(bufferedContent);
            // Content headers such as Content-Type belong to the content object, so they are
            // copied separately from the request headers.
            foreach (var header in original.Content.Headers)
            {
                content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            clone.Content = content;
        }

        foreach (var header in original.Headers)
        {
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        foreach (var option in original.Options)
        {
            clone.Options.TryAdd(option.Key, option.Value);
        }

        return Task.FromResult(clone);
    }
}
