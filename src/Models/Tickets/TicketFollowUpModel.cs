/*
 * Holds one follow-up read from JSON by System.Text.Json. Each positional parameter becomes a
 * property, and the property-targeted attribute sets its JSON key, so a C# name can differ from
 * its key, as IsPrivate does.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Landelin.Glpi.Client.Models.Common;

namespace Landelin.Glpi.Client.Models.Tickets;

/// <summary>
/// Dates stay raw strings and is_private stays an int, so callers parse or compare them themselves.
/// links is a read-only list of the shared Link model.
/// </summary>
public record TicketFollowUpModel(
    [property: JsonPropertyName("id")] int id,
    [property: JsonPropertyName("itemtype")] string itemtype,
    [property: JsonPropertyName("items_id")] int items_id,
    [property: JsonPropertyName("date")] string date,
    [property: JsonPropertyName("users_id")] int users_id,
    [property: JsonPropertyName("users_id_editor")] int users_id_editor,
    [property: JsonPropertyName("content")] string content,
    [property: JsonPropertyName("is_private")] int IsPrivate,
    [property: JsonPropertyName("requesttypes_id")] int requesttypes_id,
    [property: JsonPropertyName("date_mod")] string date_mod,
    [property: JsonPropertyName("date_creation")] string date_creation,
    [property: JsonPropertyName("timeline_position")] int timeline_position,
    [property: JsonPropertyName("sourceitems_id")] int sourceitems_id,
    [property: JsonPropertyName("sourceof_items_id")] int sourceof_items_id,
    [property: JsonPropertyName("links")] IReadOnlyList<Link> links);
