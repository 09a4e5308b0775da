using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

/// <summary>
/// Input request DTO for creating a user.
/// </summary>
public record UserCreateInputRequest(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("mobile")] string Mobile,
    [property: JsonPropertyName("realname")] string Realname,
    [property: JsonPropertyName("firstname")] string Firstname,
    [property: JsonPropertyName("is_active")] string IsActive,
    [property: JsonPropertyName("usercategories_id")] int UsercategoriesId,
    [property: JsonPropertyName("auths_id")] int AuthsId,
    [property: JsonPropertyName("authtype")] int Authtype,
    [property: JsonPropertyName("user_dn"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? UserDn = default,
    [property: JsonPropertyName("phone")] string Phone = ""
);
