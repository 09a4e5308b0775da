using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

/// <summary>
/// Input request DTO for creating a user email.
/// </summary>
public record UserEmailCreateInputRequest(
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("users_id")] int UsersId,
    [property: JsonPropertyName("is_default")] int IsDefault = 1,
    [property: JsonPropertyName("is_dynamic")] int IsDynamic = 0
);
