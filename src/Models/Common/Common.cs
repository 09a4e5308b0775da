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

/// <summary>
/// GLPI's answer to a POST: the id of the new item and its message; id -1 marks a rejection.
/// </summary>
public class GLPIGenericResponseModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }
}

/// <summary>
/// Search result whose rows are read from "data"; Data is never null, so callers use it directly.
/// </summary>
public class SearchEntityResult<T>
{
    [JsonPropertyName("data")]
    public List<T> Data { get; set; } = [];
}

/// <summary>
/// A related resource of an item, as listed in its "links".
/// </summary>
public record Link(
    [property: JsonPropertyName("rel")] string Rel,
    [property: JsonPropertyName("href")] string Href);
