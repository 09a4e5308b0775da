using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

/// <summary>
/// Request DTO for creating a user.
/// </summary>
public record UserCreateRequest(
    [property: JsonPropertyName("input")] UserCreateInputRequest UserCreateInputRequest
);
