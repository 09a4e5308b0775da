using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

/// <summary>
/// A SIM card model of the catalogue (1FF/2FF/3FF/4FF).
/// </summary>
public class DeviceSimcardModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("designation")]
    public string? Designation { get; set; }
}

/// <summary>
/// A new SIM card model for the catalogue.
/// </summary>
public class DeviceSimcardInput
{
    [JsonPropertyName("designation")]
    public string Designation { get; set; } = string.Empty;
}
