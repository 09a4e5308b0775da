/*
 * Request body for a phone line, serialized with System.Text.Json: each property maps to the
 * snake_case key named on it, and because every member is nullable and ignored when null, only the
 * fields that were set reach the JSON.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

/// <summary>
/// Fields of a phone line to create or update; unset members are left out of the JSON.
/// </summary>
public class LineInput
{
    /// <summary>
    /// With only Id and Name set, the JSON carries just the id and name keys, and none of the
    /// others as null.
    /// </summary>
    [JsonPropertyName("id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Id { get; set; }

    [JsonPropertyName("name"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Name { get; set; }

    [JsonPropertyName("caller_num"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CallerNumber { get; set; }

    [JsonPropertyName("lineoperators_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? OperatorId { get; set; }

    [JsonPropertyName("users_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? UserId { get; set; }

    [JsonPropertyName("states_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? StateId { get; set; }

    [JsonPropertyName("linetypes_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LineTypeId { get; set; }
}
