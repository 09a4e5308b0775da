/*
 * Maps one JSON record linking a user to a group, holding the link's own id and both referenced
 * ids.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

public class GroupUserModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("users_id")]
    public int UserId { get; set; }

    [JsonPropertyName("groups_id")]
    public int GroupId { get; set; }
}
