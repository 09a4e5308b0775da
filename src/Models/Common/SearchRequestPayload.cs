/*
 * Builds the body of a GLPI search request. Each positional parameter is redeclared as an init
 * property so it can carry the exact GLPI key name.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Common;

/// <summary>
/// Corpo della richiesta di ricerca, con nomi delle chiavi aderenti alle API GLPI REST.
/// </summary>
public record SearchRequestPayload(
    IReadOnlyList<CriteriaModel> criteria,
    int sort,
    string order,
    List<int> forceDisplay,
    string range = null,
    bool expandDropdowns = false)
{
    [JsonPropertyName("criteria")]
    public IReadOnlyList<CriteriaModel> criteria { get; init; } = criteria;

    [JsonPropertyName("sort")]
    public int sort { get; init; } = sort;

    [JsonPropertyName("order")]
    public string order { get; init; } = order;

    /// <summary>
    /// Serialized as "forcedisplay", the list of search option IDs to show in the results.
    /// </summary>
    [JsonPropertyName("forcedisplay")]
    public List<int> forceDisplay { get; init; } = forceDisplay;

    /// <summary>
    /// Left out of the body when null.
    /// </summary>
    [JsonPropertyName("range")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string range { get; init; } = range;

    /// <summary>
    /// Written only when true, because false is the default and is skipped.
    /// </summary>
    [JsonPropertyName("expand_dropdowns")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool expandDropdowns { get; init; } = expandDropdowns;
}
