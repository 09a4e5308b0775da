/*
 * Declares the asynchronous ticket operations the client exposes: creating tickets, searching them
 * by mail, id, date range or requester, reading and answering follow-ups, reading the last user
 * assignment date and adding validators. Every method takes an optional CancellationToken, and
 * results come back in the shared response and ticket models.
 */
using Landelin.Glpi.Client.Models.Common;
using Landelin.Glpi.Client.Models.Tickets;

namespace Landelin.Glpi.Client.Services;

public interface IGlpiTicketService
{
    Task<GLPIGenericResponseModel> CreateTicketAsync(TicketCreateRequest request, CancellationToken cancellationToken = default);

    Task<SearchResponseModel<TicketSearchResponseDetailModel>> SearchTicketsAsync(string userMail, CancellationToken cancellationToken = default);

    /// <summary>
    /// The nullable return type leaves room for an id with no matching ticket, so callers should
    /// check for null.
    /// </summary>
    Task<TicketSearchResponseDetailModel?> SearchTicketByIdAsync(int ticketId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both date bounds default to null, so callers may pass either, both or neither.
    /// </summary>
    Task<IReadOnlyList<TicketSearchResponseDetailModel>> SearchAllTicketsAsync(
        DateTime? startDate = null,
        DateTime? endDate = null,
        CancellationToken cancellationToken = default
    );

    Task<DateTime?> GetLastUserAssignmentDateAsync(int ticketId, CancellationToken cancellationToken = default);

    /// <summary>
    /// massimo defaults to 50 when the caller leaves it out.
    /// </summary>
    Task<IReadOnlyList<RequesterTicket>> SearchTicketsByRequesterAsync(
        int requesterId,
        int massimo = 50,
        CancellationToken cancellationToken = default
    );

    Task<List<TicketFollowUpModel>> GetTicketFollowUpsAsync(int ticketId, CancellationToken cancellationToken = default);

    Task<bool> AnswerFollowUpAsync(int userId, int ticketId, string ticketContent, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns no value, unlike the bool of AnswerFollowUpAsync, so callers learn of failure only
    /// through the task itself.
    /// </summary>
    Task AddTicketValidationAsync(int ticketId, IEnumerable<string> ticketValidators, CancellationToken cancellationToken = default);
}
