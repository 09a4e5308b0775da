/*
 * Link between an item and a ticket; all three properties are required, so every initializer must
 * set each one.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

public class ItemTicketInput
{
    [JsonPropertyName("itemtype")]
    public required string ItemType { get; set; }

    [JsonPropertyName("items_id")]
    public required int ItemId { get; set; }

    [JsonPropertyName("tickets_id")]
    public required int TicketId { get; set; }
}
