using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Common;

/// <summary>
/// Request bodies are sent wrapped as {"input": ...}; T may be a single item or a list.
/// </summary>
public sealed record GlpiInputEnvelope<T>(
    [property: JsonPropertyName("input")] T Input);

/// <summary>
/// One page of search results: TotalCount covers all matches, Count only this page, so TotalCount
/// is at least Count.
/// </summary>
public record SearchResponseModel<T>
{
    [JsonPropertyName("totalcount")]
    public required int TotalCount { get; init; }

    [JsonPropertyName("count")]
    public required int Count { get; init; }

    [JsonPropertyName("sort")]
    public IReadOnlyList<int> SortBy { get; init; } = [];

    [JsonPropertyName("order")]
    public IReadOnlyList<string> OrderBy { get; init; } = [];

    [JsonPropertyName("data")]
    public IReadOnlyList<T> Data { get; init; } = [];

    [JsonPropertyName("content-range")]
    public string ContentRange { get; init; } = string.Empty;
}

/// <summary>
/// One search filter, serialized as field, searchtype and value.
/// </summary>
public record CriteriaModel(
    [property: JsonPropertyName("field")] string field,
    [property: JsonPropertyName("searchtype")] string searchtype,
    [property: JsonPropertyName("value")] string value);
