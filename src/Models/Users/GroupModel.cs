/*
 * Maps one group's JSON record onto C# properties by explicit property names; the three flags stay
 * integers rather than booleans.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

public class GroupModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("completename")]
    public string? CompleteName { get; set; }

    /// <summary>
    /// The JSON groups_id here fills ParentId, unlike GroupUserModel, where the same name fills
    /// GroupId.
    /// </summary>
    [JsonPropertyName("groups_id")]
    public int ParentId { get; set; }

    [JsonPropertyName("entities_id")]
    public int EntityId { get; set; }

    [JsonPropertyName("is_recursive")]
    public int IsRecursive { get; set; }

    [JsonPropertyName("is_usergroup")]
    public int IsUserGroup { get; set; }

    [JsonPropertyName("is_itemgroup")]
    public int IsItemGroup { get; set; }
}
