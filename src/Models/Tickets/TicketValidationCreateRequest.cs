using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Tickets;

/// <summary>
/// Represents the request payload for creating a ticket validation.
/// </summary>
/// <param name="InputRequest">
/// An instance of <see cref="TicketValidationCreateInputRequest"/> containing the details of the validation to be created.
/// </param>
public record TicketValidationCreateRequest(
    [property: JsonPropertyName("input")] TicketValidationCreateInputRequest InputRequest
    );
