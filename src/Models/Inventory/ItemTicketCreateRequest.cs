/*
 * Request body wrapping one item-to-ticket link under the JSON key input.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

public class ItemTicketCreateRequest
{
    [JsonPropertyName("input")]
    public required ItemTicketInput Input { get; set; }
}
