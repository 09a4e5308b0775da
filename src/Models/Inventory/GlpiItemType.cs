/*
 * Item type names as string constants, plus a list grouping the asset kinds.
 */
namespace Landelin.Glpi.Client.Models.Inventory;

public static class GlpiItemType
{
    public const string Computer = "Computer";
    public const string Monitor = "Monitor";
    public const string Peripheral = "Peripheral";
    public const string Phone = "Phone";
    public const string NetworkEquipment = "NetworkEquipment";
    public const string ConsumableItem = "ConsumableItem";
    public const string CartridgeItem = "CartridgeItem";
    /// <summary>
    /// Holds five of the seven names; ConsumableItem and CartridgeItem are left out.
    /// </summary>
    public static readonly IReadOnlyList<string> Assets = [Computer, Monitor, Peripheral, Phone, NetworkEquipment];
}
