/*
 * Line record whose foreign ids are nullable, so absent ids stay null, while a missing id reads as
 * zero.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

public class LineModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("caller_num")]
    public string? CallerNumber { get; set; }

    [JsonPropertyName("lineoperators_id")]
    public int? OperatorId { get; set; }

    [JsonPropertyName("users_id")]
    public int? UserId { get; set; }

    [JsonPropertyName("states_id")]
    public int? StateId { get; set; }

    [JsonPropertyName("linetypes_id")]
    public int? LineTypeId { get; set; }
}

/// <summary>
/// Compact lookup result carrying the line type's name instead of its numeric id.
/// </summary>
public sealed record LineLookupResult(int Id, string? CallerNumber, string? LineTypeName);
