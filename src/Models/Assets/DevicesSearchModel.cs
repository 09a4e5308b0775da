/*
 * Maps one row of a GLPI search result onto a device or consumable entry by reading flat dotted
 * column keys into properties. Two JSON keys both feed Id. Several properties are skipped by the
 * serializer.
 */
using System.Text.Json.Serialization;
using Landelin.Glpi.Client.Models.Dropdowns;
using Landelin.Glpi.Client.Models.Inventory;

namespace Landelin.Glpi.Client.Models.Assets
{
    public class DevicesSearchModel
    {
        [JsonPropertyName("ConsumableItem.id")]
        public int Id { get; set; }

        /// <summary>
        /// This is a write-only alias: a plain "id" key also sets Id. When a row carries both keys,
        /// the one read last wins.
        /// </summary>
        [JsonPropertyName("id")]
        public int ItemId { set => Id = value; }

        [JsonPropertyName("ConsumableItem.comment")]
        public string Description { get; set; }

        [JsonPropertyName("ConsumableItem.ConsumableItemType.name")]
        public string Type { get; set; }

        [JsonPropertyName("consumableitemtypes_id")]
        public int ItemType { get; set; }

        [JsonPropertyName("pictures")]
        public string Pictures { get; set; }

        [JsonPropertyName("ConsumableItem.Consumable.id")]
        public int ResidualQuantity { get; set; }

        [JsonPropertyName("ConsumableItem.name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// SerialNumber, PrinterVendor and PrinterModel are never read from or written to JSON, so
        /// code has to fill them in.
        /// </summary>
        [JsonIgnore]
        public string SerialNumber { get; set; }

        [JsonIgnore]
        public string PrinterVendor { get; set; }

        [JsonIgnore]
        public PrinterModel PrinterModel { get; set; }

        /// <summary>
        /// It is nullable so that a row without this plugin field, or with a JSON null, leaves null
        /// instead of 0.
        /// </summary>
        [JsonPropertyName("ConsumableItem.PluginFieldsConsumableitemtraslochi.visibileinrichiestesmaltimentoarredifield")]
        public int? VisibleOnReturn { get; set; }

        [JsonPropertyName("ConsumableItem.PluginFieldsConsumableitemtraslochi.richiedivalidazioneresponsabilefieldtwo")]
        public int? RequireManagerValidation { get; set; }
        
        /// <summary>
        /// MemberwiseClone copies fields one level deep, so the copy shares the same PrinterModel
        /// instance with the original.
        /// </summary>
        public DevicesSearchModel DeepCopy()
        {
            return (DevicesSearchModel)MemberwiseClone();
        }
    }
}
