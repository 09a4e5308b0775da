using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Dropdowns;

/// <summary>
/// One location of the "Location" dropdown.
/// </summary>
public class LocationsModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("completename")]
    public string? CompleteName { get; set; }
}
