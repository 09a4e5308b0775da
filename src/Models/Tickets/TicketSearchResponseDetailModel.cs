using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Tickets;

/// <summary>
/// Represents the response model for ticket search operations.
/// </summary>
/// <remarks>
/// This model is used to encapsulate the data returned from a ticket search operation,
/// providing essential information about a ticket, including its status, priority, and
/// metadata related to its history and validation.
/// </remarks>
public record TicketSearchResponseDetailModel(
    [property: JsonPropertyName("2")]
    int Id,

    [property: JsonPropertyName("1")]
    string Title,

    [property: JsonPropertyName("80")]
    string Entity,

    [property: JsonPropertyName("12")]
    TicketStatus Status,

    [property: JsonPropertyName("19")]
    string LastEditDate,

    [property: JsonPropertyName("15")]
    string CreationDate,

    [property: JsonPropertyName("3")]
    int Priority,

    [property: JsonPropertyName("4")]
    string Requester,

    [property: JsonPropertyName("5")]
    object? TechnicalUser, // Can be a string (username) or an array of strings (["username <email>"])

    [property: JsonPropertyName("7")]
    string Categories,

    [property: JsonPropertyName("18")]
    object ResolutionTime, // Can be "" or an int

    [property: JsonPropertyName("76668")]
    string RequesterEmail,

    [property: JsonPropertyName("21")]
    string Content,

    [property: JsonPropertyName("17")]
    string SolvedDate,

    [property: JsonPropertyName("64")]
    string LastEditedBy,

    [property: JsonPropertyName("45")]
    object DurationTotal, // Can be "" or an int

    [property: JsonPropertyName("72")]
    string LastFollowUpDate,

    [property: JsonPropertyName("52")]
    ValidationTicketStatus ValidationStatus,

    // --- Additional fields that may be present in search results ---

    /// <summary>
    /// Ticket type field (GLPI ID 14 = type; may be a string or int).
    /// </summary>
    [property: JsonPropertyName("14")]
    object? TicketType = null,

    /// <summary>
    /// Last known "closed at" timestamp (GLPI search ID 16 = close date).
    /// </summary>
    [property: JsonPropertyName("16")]
    string? CloseDate = null,

    /// <summary>
    /// Assigned group for the ticket (GLPI search ID 8 = assigned group, "grp" field).
    /// May be a string (group name) or JsonElement array.
    /// </summary>
    [property: JsonPropertyName("8")]
    object? AssignedGroup = null
)
{
    /// <summary>
    /// Returns the display text of the technician assigned to this ticket
    /// (ID 5 = GROUP_TECHNICIAN). Arrays are handled by joining non-empty string elements.
    /// </summary>
    public string? TechnicianDisplayName => ExtractDisplayText(TechnicalUser);

    /// <summary>
    /// Returns the display text of the assigned group (ID 8 = grp field).
    /// Handles the same forms as <see cref="TechnicianDisplayName"/>.
    /// </summary>
    public string? AssignedGroupDisplayName => ExtractDisplayText(AssignedGroup);

    /// <summary>
    /// Returns the ticket type integer ID (1 = Incident, 2 = Service Request).
    /// Useful for filtering tickets by type without string-vs-int ambiguity.
    /// </summary>
    public int? TicketTypeId => ExtractInt(TicketType);

    /// <summary>
    /// Extracts a display text from a heterogeneous GLPI search result value.
    /// GLPI's searchOptions returns:
    ///   - a plain string (the username or group name),
    ///   - a JSON array of strings, or
    ///   - a number.
    /// Returns null when the value is absent or a JSON null.
    /// </summary>
    private static string? ExtractDisplayText(object? raw)
    {
        // Order matters only for JsonElement kinds; a value that is not a JsonElement falls to the
        // last arm and uses its own ToString, so a plain string assigned in code passes through
        // unchanged. Array elements that are not strings are rendered with ToString, and blank
        // entries are dropped before joining, so ["alice", "", "bob"] gives "alice, bob" and an
        // empty array gives "" rather than null. Numbers keep their raw JSON text, so 12 stays
        // "12" with no culture formatting. JSON objects and booleans are not matched by any
        // JsonElement arm and reach the fallback, which returns their JSON text.
        return raw switch
        {
            JsonElement { ValueKind: JsonValueKind.String } elem => elem.GetString(),
            JsonElement { ValueKind: JsonValueKind.Array } arr => string.Join(", ",
                arr.EnumerateArray()
                   .Select(item => item.ValueKind == JsonValueKind.String
                       ? item.GetString()
                       : item.ToString())
                   .Where(s => !string.IsNullOrWhiteSpace(s))),
            JsonElement { ValueKind: JsonValueKind.Number } e => e.GetRawText(),
            JsonElement { ValueKind: JsonValueKind.Null } or JsonElement { ValueKind: JsonValueKind.Undefined } => null,
            null => null,
            _ => raw.ToString()
        };
    }

    /// <summary>
    /// Extracts an int from a GLPI search result value that may be a JSON number
    /// (e.g. 1, 2) or a numeric string (e.g. "1", "2").
    /// Returns null when the value is absent, empty, or non-numeric.
    /// </summary>
    private static int? ExtractInt(object? raw) => raw switch
    {
        JsonElement { ValueKind: JsonValueKind.Number } elem => elem.GetInt32(),
        JsonElement { ValueKind: JsonValueKind.String } elem when int.TryParse(elem.GetString(), out var n) => n,
        _ => null
    };
}
