using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Tickets;

/// <summary>
/// Represents the input data required to create a ticket validation request.
/// </summary>
/// <param name="UserIdValidate">
/// The unique identifier of the user who will validate the ticket.
/// </param>
/// <param name="TicketId">
/// The unique identifier of the ticket to be validated.
/// </param>
/// <param name="SubmissionDate">
/// The date when the validation request was submitted.
/// </param>
/// <param name="Status">
/// The status of the ticket validation request. Defaults to 2 (waiting).
/// </param>
/// <param name="CommentValidation">
/// An optional comment providing additional context for the ticket validation request. Defaults to "In attesa di validazione".
/// </param>
public record TicketValidationCreateInputRequest(
    [property: JsonPropertyName("users_id_validate")] int UserIdValidate,
    [property: JsonPropertyName("tickets_id")] int TicketId,
    [property: JsonPropertyName("submission_date")] string SubmissionDate,
    [property: JsonPropertyName("status")] int Status = 2,
    [property: JsonPropertyName("comment_validation")] string CommentValidation = "In attesa di validazione"
);
