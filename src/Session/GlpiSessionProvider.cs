/*
 * Opens, caches and closes a GLPI session token. GetTokenAsync returns the cached token while it
 * is younger than SessionLifetime; otherwise it opens a new one through initSession under a
 * one-slot semaphore. Invalidate and KillAsync clear the cache, so the next GetTokenAsync opens a
 * fresh session, and KillAsync also asks the server to end the old one. All HTTP calls here use
 * the bare Session client and send the app token header.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Landelin.Glpi.Client.Http;

namespace Landelin.Glpi.Client.Session;

/// <summary>
/// Ottiene e mantiene il Session-Token GLPI. Thread-safe: una sola InitSession alla volta,
/// il token viene riaperto quando supera la durata configurata o dopo <see cref="Invalidate"/>.
/// </summary>
public sealed class GlpiSessionProvider : IGlpiSessionProvider, IDisposable
{
    // Pipeline senza auto-login: evita la ricorsione InitSession -> handler -> token.
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<GlpiOptions> _options;
    private readonly ILogger<GlpiSessionProvider> _logger;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// The semaphore has one slot, so at most one initSession runs at a time. It is disposed in
    /// Dispose.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(initialCount: 1, maxCount: 1);
    /// <summary>
    /// This field is read and written without the lock on the fast path and in Invalidate and
    /// KillAsync; only opening a session is serialized.
    /// </summary>
    private GlpiSessionToken? _token;

    public GlpiSessionProvider(
        IHttpClientFactory httpClientFactory,
        IOptions<GlpiOptions> options,
        ILogger<GlpiSessionProvider> logger,
        TimeProvider? timeProvider = null)
    {
        _httpClientFactory = httpClientFactory;
        _options = options;
        _logger = logger;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<string> GetTokenAsync(CancellationToken cancellationToken = default)
    {
        // Lock-free fast path: a still-valid token is returned without touching the semaphore.
        var current = _token;
        if (IsUsable(current))
            return current.Value;

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // When two callers both find an expired token, they queue here. The first opens a
            // session, and the second sees the fresh token and returns it without a second
            // initSession.
            current = _token; // ricontrollato dentro il lock (double-checked locking)
            if (IsUsable(current))
                return current.Value;

            var fresh = await InitSessionAsync(cancellationToken).ConfigureAwait(false);
            _token = fresh;
            return fresh.Value;
        }
        finally
        {
            _gate.Release();
        }
    }

    public void Invalidate()
    {
        if (_token is not null)
            _logger.LogInformation("Sessione GLPI invalidata: la prossima chiamata ne aprira' una nuova.");
        _token = null;
    }

    public async Task KillAsync(CancellationToken cancellationToken = default)
    {
        var current = _token;
        _token = null; // il token non è più nostro anche se la chiamata fallisce

        if (current is null)
            return;

        // Only HttpRequestException and TaskCanceledException are caught and logged. Any other
        // exception reaches the caller, with the token already cleared.
        try
        {
            using var client = CreateClient();
            using var request = new HttpRequestMessage(HttpMethod.Get, "killSession");
            request.Headers.Add(GlpiHeaders.AppToken, _options.Value.AppToken);
            request.Headers.Add(GlpiHeaders.SessionToken, current.Value);

            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("killSession GLPI: {StatusCode}", (int)response.StatusCode);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
        {
            _logger.LogWarning(exception, "killSession GLPI non riuscita; la sessione scadra' per timeout.");
        }
    }

    /// <summary>
    /// The age must be strictly below SessionLifetime. With a 10-minute lifetime, a token acquired
    /// exactly 600 seconds ago is already unusable.
    /// </summary>
    private bool IsUsable([NotNullWhen(true)] GlpiSessionToken? token) =>
        token is not null && _timeProvider.GetUtcNow() - token.AcquiredAt < _options.Value.SessionLifetime;

    private async Task<GlpiSessionToken> InitSessionAsync(CancellationToken cancellationToken)
    {
        var options = _options.Value;

        using var client = CreateClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, "initSession?get_full_session=true");
        request.Headers.Add(GlpiHeaders.AppToken, options.AppToken);
        // The user token goes in an Authorization header with the user_token scheme, alongside the
        // app token header.
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("user_token", options.UserToken);

        using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        // The body is read first, so a failure status can be thrown together with its content.
        if (!response.IsSuccessStatusCode)
            throw GlpiApiException.FromResponse(response.StatusCode, body, "initSession");

        var sessionToken = ExtractSessionToken(body);
        if (string.IsNullOrWhiteSpace(sessionToken))
            throw new GlpiApiException(response.StatusCode, null,
                "initSession ha risposto 200 ma senza session_token.", body, "initSession");

        _logger.LogInformation("Sessione GLPI aperta.");
        return new GlpiSessionToken(sessionToken, _timeProvider.GetUtcNow());
    }

    private static string? ExtractSessionToken(string body)
    {
        // JsonDocument.Parse throws on a body that is not valid JSON. A missing or non-string
        // session_token yields null, which the caller turns into an exception.
        using var document = JsonDocument.Parse(body);
        return document.RootElement.TryGetProperty("session_token", out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    private HttpClient CreateClient() => _httpClientFactory.CreateClient(GlpiClientNames.Session);

    public void Dispose() => _gate.Dispose();
}
