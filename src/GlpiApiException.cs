namespace Landelin.Glpi.Client;

using System.Net;
using System.Text.Json;

/// <summary>
/// Errore restituito dall'API GLPI.
/// </summary>
/// <remarks>
/// GLPI risponde con un array JSON <c>["ERROR_CODE", "messaggio", ...]</c>
/// e uno status HTTP coerente; questa eccezione li espone entrambi
/// in forma tipizzata, mantenendo il corpo grezzo per la diagnostica.
/// </remarks>
public sealed class GlpiApiException : Exception
{
    public GlpiApiException(
        HttpStatusCode statusCode,
        string? errorCode,
        string message,
        string? rawBody,
        string requestUri)
        : base(message)
    {
        StatusCode = statusCode;
        ErrorCode = errorCode;
        RawBody = rawBody;
        RequestUri = requestUri;
    }

    /// <summary>Status HTTP della risposta.</summary>
    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// Codice GLPI di errore nella forma <c>ERROR_...</c>,
    /// se la risposta ne conteneva uno.
    /// </summary>
    public string? ErrorCode { get; }

    /// <summary>Corpo grezzo della risposta, utile in fase di diagnostica.</summary>
    public string? RawBody { get; }

    /// <summary>URI che ha prodotto l'errore.</summary>
    public string RequestUri { get; }

    /// <summary>
    /// <see langword="true"/> per le risposte 4xx diverse da 401: tipicamente un
    /// errore di validazione o di campi mancanti.
    /// </summary>
    public bool IsValidationError =>
        (int)StatusCode >= 400
        && (int)StatusCode < 500
        && StatusCode != HttpStatusCode.Unauthorized;

    /// <summary>
    /// <see langword="true"/> per le risposte 5xx: errore lato GLPI o del proxy,
    /// candidato normale al retry con backoff.
    /// </summary>
    public bool IsServerError => (int)StatusCode >= 500;

    /// <summary>
    /// Costruisce l'eccezione da una risposta non riuscita, estraendo
    /// codice e messaggio dal corpo quando è nel formato JSON di GLPI.
    /// </summary>
    public static GlpiApiException FromResponse(
        HttpStatusCode statusCode,
        string? body,
        string requestUri)
    {
        (string? ErrorCode, string? ErrorMessage) parsed = Parse(body);

        // The code suffix is added only when a code was parsed. With a single string, the message
        // after the dash is empty.
        string message = parsed.ErrorCode is null
            ? $"Chiamata GLPI fallita ({(int)statusCode} {statusCode}) su '{requestUri}'."
            : $"Chiamata GLPI fallita ({(int)statusCode} {statusCode}) su '{requestUri}': {parsed.ErrorCode} - {parsed.ErrorMessage}";

        // The raw body is kept even when parsing yielded nothing.
        return new GlpiApiException(statusCode, parsed.ErrorCode, message, body, requestUri);
    }

    /// <summary>
    /// Interpreta il corpo d'errore GLPI. Il formato canonico è
    /// <c>["ERROR_CODE", "messaggio"]</c>; corpi inattesi lasciano a
    /// <see langword="null"/> i campi estratti, senza far fallire la diagnostica.
    /// </summary>
    private static (string? ErrorCode, string? ErrorMessage) Parse(string? body)
    {
        // A null body must return here because JsonDocument.Parse throws ArgumentNullException on
        // null, and the catch below handles only JsonException.
        if (string.IsNullOrWhiteSpace(body))
        {
            return (null, null);
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            // Object or scalar bodies do not follow the array format, so both fields stay null.
            if (document.RootElement.ValueKind != JsonValueKind.Array)
            {
                return (null, null);
            }

            // Non-string elements are dropped before indexing, so positions shift. For example,
            // [404, "ERROR_X", "msg"] yields code "ERROR_X" and message "msg". Strings after the
            // second are ignored.
            string?[] items = document.RootElement.EnumerateArray()
                .Where(x => x.ValueKind == JsonValueKind.String)
                .Select(x => x.GetString())
                .ToArray();

            return items.Length switch
            {
                0 => (null, null),
                1 => (items[0], null),
                _ => (items[0], items[1]),
            };
        }
        catch (JsonException)
        {
            // Malformed JSON yields null fields, so building the exception never fails on the
            // body.
            return (null, null);
        }
    }
}
