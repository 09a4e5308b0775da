/*
 * Holds one log entry read from JSON. It renames keys such as id_search_option to other C# names
 * and keeps the date as a raw string.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Tickets;

public record TicketLogEntry(
    [property: JsonPropertyName("id")] int Id,
    [property: JsonPropertyName("itemtype_link")] string LinkedItemType,
    [property: JsonPropertyName("linked_action")] int LinkedAction,
    [property: JsonPropertyName("date_mod")] string DateMod,
    [property: JsonPropertyName("id_search_option")] int SearchOptionId,
    [property: JsonPropertyName("new_value")] string NewValue
);
