/*
 * Builds the JSON body for adding a follow-up. The outer class puts the detail object under the
 * key input, and callers must set it because it is required.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Tickets;

public class TicketFollowUpRequestModel
{
    [JsonPropertyName("input")]
    public required TicketFollowUpRequestDetailModel TicketFollowUpRequestDetailModel { get; set; }
}

public class TicketFollowUpRequestDetailModel
{
        [JsonPropertyName("items_id")]
    public int TicketId { get; set; }
    
    [JsonPropertyName("itemtype")]
    public string Itemtype { get; set; } = "Ticket";
    
    [JsonPropertyName("content")]
    public string Content { get; set; } = string.Empty;
    
    /// <summary>
    /// Itemtype and RequesttypesId have defaults that are sent unless overwritten. The other ints
    /// stay 0 when not set.
    /// </summary>
    [JsonPropertyName("requesttypes_id")]
    public int RequesttypesId { get; set; } = 1;
    
    [JsonPropertyName("is_private")]
    public int IsPrivate { get; set; }
    
    [JsonPropertyName("users_id")]
    public int UsersId { get; set; }
    
    [JsonPropertyName("sourceitems_id")]
    public int SourceitemsId { get; set; }
    
    [JsonPropertyName("sourceof_items_id")]
    public int SourceofItemsId { get; set; }
}
