/*
 * Holds one knowledge base entry read from JSON, mapping the reply's lowercase keys onto four
 * properties.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Knowbase;

public class KnowbaseItemModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("answer")]
    public string Answer { get; set; }

    /// <summary>
    /// Kept as raw text; no date parsing happens here.
    /// </summary>
    [JsonPropertyName("date_mod")]
    public string DateMod { get; set; }
}
