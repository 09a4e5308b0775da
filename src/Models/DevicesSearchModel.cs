using System.Text.Json.Serialization;

using Landelin.Glpi.Client.Models.Dropdowns;

namespace Landelin.Glpi.Client.Models
{
    /// <summary>
    /// Modello del risultato di ListSearchOptions Devices SoftwareLicense endpoint
    /// Advanced - Search options
    /// https://glpi-project.org/documentation/search-in-the-rest-api/#advanced-search-options
    /// </summary>
    public class DevicesSearchModel
    {
        /// <summary>
        /// Identificativo univoco dell'elemento
        /// </summary>
        [JsonPropertyName("ConsumableItem.id")]
        public int Id { get; set; }

        /// <summary>
        /// Identificativo univoco dell'elemento
        /// </summary>
        [JsonPropertyName("id")]
        public int ItemId { set => Id = value; }

        /// <summary>
        /// Nome dell'elemento
        /// </summary>
        [JsonPropertyName("ConsumableItem.name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Descrizione dell'elemento - (Commento)
        /// </summary>
        [JsonPropertyName("ConsumableItem.comment")]
        public string Description { get; set; }

        /// <summary>
        /// Tipo di elemento
        /// </summary>
        [JsonPropertyName("ConsumableItem.ConsumableItemType.name")]
        public string Type { get; set; }

        /// <summary>
        /// Id tipo di elemento
        /// </summary>
        [JsonPropertyName("consumableitemtypes_id")]
        public int ItemType { get; set; }

        /// <summary>
        /// Held as the raw string from "pictures" and not parsed here. With default
        /// System.Text.Json settings the JSON value must be a string or null, and an array or
        /// object there makes deserialization throw.
        /// </summary>
        [JsonPropertyName("pictures")]
        public string Pictures { get; set; }

        /// <summary>
        /// Quantità residua di scorta dell'elemento
        /// </summary>
        [JsonPropertyName("ConsumableItem.Consumable.id")]
        public int ResidualQuantity { get; set; }

        /// <summary>
        /// Flag di visualizzazione sull'interfaccia utente degli elementi da restituire
        /// </summary>
        [JsonPropertyName("ConsumableItem.PluginFieldsConsumableitemtraslochi.visibileinrichiestesmaltimentoarredifield")]
        public int? VisibleOnReturn { get; set; }

        /// <summary>
        /// Flag di esclusione della validazione del responsabile
        /// </summary>
        [JsonPropertyName("ConsumableItem.PluginFieldsConsumableitemtraslochi.richiedivalidazioneresponsabilefieldtwo")]
        public int? RequireManagerValidation { get; set; }

        /// <summary>
        /// Seriale
        /// </summary>
        [JsonIgnore]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Produttore Stampante
        /// </summary>
        [JsonIgnore]
        public string PrinterVendor { get; set; }

        /// <summary>
        /// Modello Stampante
        /// </summary>
        [JsonIgnore]
        public PrinterModel PrinterModel { get; set; }

        /// <summary>
        /// Copies every property, including the JsonIgnore ones (SerialNumber, PrinterVendor,
        /// PrinterModel), which deserialization never fills and which must be set in code.
        /// </summary>
        public DevicesSearchModel DeepCopy()
        {
            // MemberwiseClone makes a shallow copy. Ints and strings need nothing more, since
            // strings cannot change, but PrinterModel stays a shared reference, so changing its
            // members on the copy also changes the original.
            return (DevicesSearchModel)MemberwiseClone();
        }
    }
}
