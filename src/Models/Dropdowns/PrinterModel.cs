/*
 * Reads one printer model row from a search result, including a vendor name reached through a
 * nested column path.
 */
using System.Text.Json.Serialization;
namespace Landelin.Glpi.Client.Models.Dropdowns;

public class PrinterModel
{

    [JsonPropertyName("PrinterModel.id")]
    public int? PrinterId { get; set; }

    [JsonPropertyName("PrinterModel.name")]
    public string Model { get; set; }

    [JsonPropertyName("PrinterModel.product_number")]
    public string ProductNumber { get; set; }

    /// <summary>
    /// The whole dotted path is one literal key.
    /// </summary>
    [JsonPropertyName("PrinterModel.PluginFieldsPrintermodelmarca.PluginFieldsMarcafieldDropdown.completename")]
    public string Vendor { get; set; }
}
