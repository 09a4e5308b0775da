/*
 * Holds a ticket's id, title, optional opening time and status label.
 */
namespace Landelin.Glpi.Client.Models.Tickets
{
    public sealed record RequesterTicket(
        int Id,
        string Title,
        DateTime? OpenedAt,
        string? StatusLabel);
}
