using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

/// <summary>
/// Request DTO for creating a user email.
/// </summary>
public record UserEmailCreateRequest(
    [property: JsonPropertyName("input")] UserEmailCreateInputRequest UserEmailCreateInputRequest
);
