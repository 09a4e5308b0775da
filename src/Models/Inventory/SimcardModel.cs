/*
 * SIM card records and their PIN and PUK codes, each property mapped to a snake_case JSON key; the
 * codes sit in a separate record from the main model.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

public class SimcardModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("itemtype")]
    public string? ItemType { get; set; }

    [JsonPropertyName("items_id")]
    public int ItemId { get; set; }

    [JsonPropertyName("devicesimcards_id")]
    public int DeviceSimcardId { get; set; }

    [JsonPropertyName("serial")]
    public string? Serial { get; set; }

    [JsonPropertyName("otherserial")]
    public string? OtherSerial { get; set; }

    [JsonPropertyName("msin")]
    public string? Msin { get; set; }

    [JsonPropertyName("lines_id")]
    public int? LineId { get; set; }

    [JsonPropertyName("states_id")]
    public int? StateId { get; set; }

    [JsonPropertyName("users_id")]
    public int? UserId { get; set; }

    [JsonPropertyName("groups_id")]
    public int? GroupId { get; set; }

    [JsonPropertyName("entities_id")]
    public int? EntityId { get; set; }

    /// <summary>
    /// Kept as an integer flag, so a JSON number is expected here rather than a boolean.
    /// </summary>
    [JsonPropertyName("is_deleted")]
    public int IsDeleted { get; set; }
}

/// <summary>
/// Id has no JSON name attribute, so it binds under the serializer's naming for Id, unlike the four
/// codes.
/// </summary>
public sealed record SimcardSecrets(
    int Id,
    [property: JsonPropertyName("pin")] string? Pin,
    [property: JsonPropertyName("pin2")] string? Pin2,
    [property: JsonPropertyName("puk")] string? Puk,
    [property: JsonPropertyName("puk2")] string? Puk2
);
