using System.Net.Http.Json;
using System.Text.Json;

namespace Landelin.Glpi.Client.Http;

/// <summary>
/// Wrapper espositivo dell'<see cref="HttpClient"/> per l'API GLPI: le chiamate restituiscono
/// direttamente il modello tipizzato, oppure un'eccezione tipizzata in caso di errore.
/// Gli header di sessione vengono aggiunti dall'handler di pipeline
/// (<see cref="ServiceCollectionExtensions"/>),
/// non da questo wrapper.
/// </summary>
public sealed class GlpiHttpClient
{
    /// <summary>
    /// These web defaults plus case-insensitive matching are used both to serialize request bodies
    /// and to read responses.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true
    };

    private readonly HttpClient _httpClient;

    public GlpiHttpClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Uri BaseAddress => _httpClient.BaseAddress;

    /// <summary>GET su un endpoint relativo alla base URL, deserializzando la risposta in <typeparamref name="T"/>.</summary>
    public Task<T> GetAsync<T>(string relativeUri, CancellationToken cancellationToken = default)
    {
        return SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, relativeUri), cancellationToken);
    }

    /// <summary>POST del payload JSON, deserializzando la risposta in <typeparamref name="TResponse"/>.</summary>
    public Task<TResponse> PostAsync<TRequest, TResponse>(
        string relativeUri, TRequest payload, CancellationToken cancellationToken = default)
    {
        return SendAsync<TResponse>(new HttpRequestMessage(HttpMethod.Post, relativeUri)
        {
            Content = JsonContent.Create(payload, options: SerializerOptions)
        }, cancellationToken);
    }

    /// <summary>PUT del payload JSON, deserializzando la risposta in <typeparamref name="TResponse"/>.</summary>
    public Task<TResponse> PutAsync<TRequest, TResponse>(
        string relativeUri, TRequest payload, CancellationToken cancellationToken = default)
    {
        return SendAsync<TResponse>(new HttpRequestMessage(HttpMethod.Put, relativeUri)
        {
            Content = JsonContent.Create(payload, options: SerializerOptions)
        }, cancellationToken);
    }

    /// <summary>
    /// Takes ownership of the request and always disposes it. Do not reuse a message after passing
    /// it here.
    /// </summary>
    public async Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken cancellationToken = default)
    {
        using (request)
        {
            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // The body is read before the status check so the error can carry the server's text.
            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw GlpiApiException.FromResponse(response.StatusCode, body, request.RequestUri?.ToString());
            }

            // An empty or whitespace body is not parsed. It yields default(T): null for reference
            // types, zero for numbers.
            if (string.IsNullOrWhiteSpace(body))
            {
                return default;
            }

            try
            {
                return JsonSerializer.Deserialize<T>(body, SerializerOptions);
            }
            catch (JsonException ex)
            {
                // A parse failure keeps the success status and the raw body, so the caller can
                // still inspect what arrived.
                throw new GlpiApiException(
                    response.StatusCode,
                    null,
                    $"Risposta GLPI non deserializzabile in {typeof(T).Name} su '{request.RequestUri}'.",
                    body,
                    request.RequestUri?.ToString())
                {
                    Source = ex.Source
                };
            }
        }
    }

    /// <summary>Codifica un segmento di URI (ID o chiave di un endpoint GLPI).</summary>
    public static string Escape(string value) => Uri.EscapeDataString(value);
}
