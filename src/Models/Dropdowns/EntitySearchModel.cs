/*
 * Reads one entity row from a search result whose columns carry "Entity."-prefixed names.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Dropdowns;

public class EntitySearchModel
{
    [JsonPropertyName("Entity.id")]
    public int Id { get; set; }

    [JsonPropertyName("Entity.name")]
    public string Name { get; set; } = string.Empty;
}
