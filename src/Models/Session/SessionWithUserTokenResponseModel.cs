/*
 * Holds a session token read from JSON; it stays empty, not null, when the key is absent.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Session;

public class SessionWithUserTokenResponseModel
{
    [JsonPropertyName("session_token")]
    public string SessionToken { get; set; } = string.Empty;
}
