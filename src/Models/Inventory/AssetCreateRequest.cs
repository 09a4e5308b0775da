/*
 * Request body wrapping a single asset input under the JSON key input.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

public class AssetCreateRequest
{
    [JsonPropertyName("input")]
    public required AssetInput Input { get; set; }
}
