/*
 * Builds the body for creating a ticket: TicketCreateRequest nests a TicketInput under input. Most
 * values travel as strings, and several have defaults that are sent as they are unless a caller
 * sets them.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Tickets;

public class TicketInput
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("content")]
    public string Content { get; set; } = string.Empty;

    [JsonPropertyName("locations_id")]
    public string LocationsId { get; set; } = "15";

    [JsonPropertyName("type")]
    public string Type { get; set; } = "1";

    [JsonPropertyName("status")]
    public string Status { get; set; } = "1";

    /// <summary>
    /// Nullable members left unset are written as JSON null, unless the serializer options ignore
    /// nulls.
    /// </summary>
    [JsonPropertyName("_users_id_requester")]
    public string? UsersIdRequester { get; set; }

    [JsonPropertyName("urgency")]
    public string Urgency { get; set; } = "3";

    [JsonPropertyName("itilcategories_id")]
    public string? ItilcategoriesId { get; set; }

    [JsonPropertyName("indirizzoipfield")]
    public string? Indirizzoipfield { get; set; }

    [JsonPropertyName("nomefield")]
    public string? Nome { get; set; }

    [JsonPropertyName("cognomefield")]
    public string? Cognome { get; set; }

    [JsonPropertyName("codicefiscalefield")]
    public string? CodiceFiscale { get; set; }

    [JsonPropertyName("emailfield")]
    public string? Email { get; set; }

    [JsonPropertyName("telefonofield")]
    public string? Telefono { get; set; }

    /// <summary>
    /// The only numeric member here, so it is sent as a JSON number, not a string.
    /// </summary>
    [JsonPropertyName("plugin_fields_areacriticafielddropdowns_id")]
    public int? CriticalAreaId { get; set; }

    [JsonPropertyName("stanzafield")]
    public string? Stanza { get; set; }

    [JsonPropertyName("uniterogantefield")]
    public string? UnitaErogante { get; set; }

    /// <summary>
    /// null! only silences the nullable warning; the value stays null until a caller sets it.
    /// </summary>
    [JsonPropertyName("entities_id")]
    public string EntityId { get; set; } = null!;
}

public class TicketCreateRequest
{
    [JsonPropertyName("input")]
    public required TicketInput Input { get; set; }
}
