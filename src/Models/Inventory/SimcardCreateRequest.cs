/*
 * Request body wrapping one SIM card input under the JSON key input.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

public class SimcardCreateRequest
{
    [JsonPropertyName("input")]
    public required SimcardInput Input { get; set; }
}
