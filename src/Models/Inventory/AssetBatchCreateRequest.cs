/*
 * Request body carrying a list of asset inputs under the JSON key input.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

public class AssetBatchCreateRequest
{
    [JsonPropertyName("input")]
    public required IReadOnlyList<AssetInput> Input { get; set; }
}
