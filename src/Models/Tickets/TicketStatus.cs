using System.Text.Json.Serialization;
 


namespace Landelin.Glpi.Client.Models.Tickets;

/// <summary>Stati del ticket GLPI. I valori numerici sono quelli persistiti in <c>glpi_tickets.status</c>.</summary>
public enum TicketStatus
{
    /// <summary>
    /// The gap after 6 is deliberate: these numbers must match the stored values, so do not
    /// renumber them.
    /// </summary>
    NEW = 1,
    PROCESSING_ASSIGNED = 2,
    PROCESSING_PLANNED = 3,
    PENDING = 4,
    SOLVED = 5,
    CLOSED = 6,
    APPROVAL = 10
}

/// <summary>Stati di approvazione ticket GLPI.</summary>
public enum ValidationTicketStatus
{
    /// <summary>
    /// Values start at 1. The default 0 of an uninitialized field matches no member.
    /// </summary>
    NONE = 1,
    TO_BE_APPROVED = 2,
    APPROVED = 3,
    NOT_APPROVED = 4
}
