using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

/// <summary>
/// An asset (Computer, Phone, Peripheral, ...) as read back.
/// </summary>
public class AssetModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("serial")]
    public string? Serial { get; set; }

    [JsonPropertyName("otherserial")]
    public string? OtherSerial { get; set; }

    [JsonPropertyName("states_id")]
    public int? StateId { get; set; }
}

/// <summary>
/// Fields of an asset to create or update; unset members are left out of the JSON, so an update
/// changes only what it sets.
/// </summary>
public class AssetInput
{
    [JsonPropertyName("id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Id { get; set; }

    [JsonPropertyName("name"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Name { get; set; }

    [JsonPropertyName("serial"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Serial { get; set; }

    [JsonPropertyName("otherserial"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? OtherSerial { get; set; }

    [JsonPropertyName("states_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? StateId { get; set; }
}
