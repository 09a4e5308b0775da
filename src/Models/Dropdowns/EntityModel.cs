using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Dropdowns;

/// <summary>
/// One entity, or one entry of a dropdown read in the same shape.
/// </summary>
public class EntityModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("completename")]
    public string? CompleteName { get; set; }
}
