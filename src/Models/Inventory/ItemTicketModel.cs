/*
 * Immutable item-to-ticket link, including its own id, deserialized through the record's
 * constructor parameters.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Inventory;

public record ItemTicketModel(
    [property: JsonPropertyName("id")] int Id,
    [property: JsonPropertyName("itemtype")] string ItemType,
    [property: JsonPropertyName("items_id")] int ItemId,
    [property: JsonPropertyName("tickets_id")] int TicketId);
