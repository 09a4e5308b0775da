/*
 * Immutable search result carrying an item type, id, name and two serials.
 */
using Landelin.Glpi.Client.Models.Users;

namespace Landelin.Glpi.Client.Services
{
    public sealed record AssetSearchResult(string ItemType, int Id, string? Name, string? Serial, string? OtherSerial);
}
