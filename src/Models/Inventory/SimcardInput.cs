/*
 * Request body for a SIM card, serialized with System.Text.Json to the snake_case keys named on
 * each property; every member is nullable and skipped when null, so a payload carries only what
 * was set, for example just id and serial on an update.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

/// <summary>
/// Fields of a SIM card to install or update, secrets included; unset members are left out of the
/// JSON.
/// </summary>
public class SimcardInput
{
    [JsonPropertyName("id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Id { get; set; }

    [JsonPropertyName("itemtype"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ItemType { get; set; }

    [JsonPropertyName("items_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? ItemId { get; set; }

    [JsonPropertyName("devicesimcards_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? DeviceSimcardId { get; set; }

    [JsonPropertyName("serial"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Serial { get; set; }

    [JsonPropertyName("lines_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LineId { get; set; }

    /// <summary>
    /// PIN and PUK codes are strings, so a code such as 0042 keeps its leading zeros in the JSON,
    /// which an int property would drop.
    /// </summary>
    [JsonPropertyName("pin"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Pin { get; set; }

    [JsonPropertyName("pin2"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Pin2 { get; set; }

    [JsonPropertyName("puk"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Puk { get; set; }

    [JsonPropertyName("puk2"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Puk2 { get; set; }
}
