/*
 * Maps a document response to its numeric id and stored file path.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Documents;

public record DocumentResponseModel(
    [property: JsonPropertyName("id")] int Id,
    [property: JsonPropertyName("filepath")] string FilePath);
