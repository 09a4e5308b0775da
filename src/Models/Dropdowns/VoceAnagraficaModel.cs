using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Dropdowns;

/// <summary>
/// Voce di un'anagrafica (dropdown) GLPI qualsiasi.
/// </summary>
public class VoceAnagraficaModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

/// <summary>
/// Dati di una nuova voce di anagrafica.
/// </summary>
public class VoceAnagraficaInput
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;
}
