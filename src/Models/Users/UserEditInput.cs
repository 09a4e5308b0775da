using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

/// <summary>
/// Fields of a user to update; unset members are left out of the JSON, so they keep their value.
/// </summary>
public class UserEditInput
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("realname"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Realname { get; set; }

    [JsonPropertyName("firstname"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Firstname { get; set; }

    [JsonPropertyName("phone"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Phone { get; set; }

    [JsonPropertyName("mobile"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Mobile { get; set; }
}
