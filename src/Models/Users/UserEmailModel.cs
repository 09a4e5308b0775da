using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

/// <summary>
/// One e-mail address of a user; a user may have several, one of them the default.
/// </summary>
public class UserEmailModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("users_id")]
    public int UserId { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("is_default")]
    public int IsDefault { get; set; }
}
