/*
 * Helpers that pull object rows out of a GLPI search reply and read cells keyed by column id,
 * turning missing or mismatched cells into 0 or null instead of throwing.
 */
using System.Globalization;
using System.Text.Json;

namespace Landelin.Glpi.Client.Services;

/// <summary>Lettura tollerante delle righe restituite dalla search engine di GLPI.</summary>
internal static class RigheRicerca
{
    /// <summary>
    /// Yields nothing when "data" is missing or not an array, and skips non-object rows.
    /// </summary>
    public static IEnumerable<JsonElement> Righe(JsonElement payload)
    {
        if (payload.ValueKind != JsonValueKind.Object || !payload.TryGetProperty("data", out var data)) yield break;
        if (data.ValueKind != JsonValueKind.Array) yield break;
        foreach (var riga in data.EnumerateArray())
            if (riga.ValueKind == JsonValueKind.Object) yield return riga;
    }

    /// <summary>
    /// A number that does not fit in Int32 also gives 0.
    /// </summary>
    public static int LeggiInt(JsonElement riga, int colonna)
    {
        if (!riga.TryGetProperty(colonna.ToString(CultureInfo.InvariantCulture), out var cella)) return 0;
        return cella.ValueKind switch
        {
            JsonValueKind.String => int.TryParse(cella.GetString(), out var val) ? val : 0,
            JsonValueKind.Number => cella.TryGetInt32(out var val32) ? val32 : 0,
            _ => 0,
        };
    }

    public static string? LeggiStringa(JsonElement riga, int colonna)
    {
        if (!riga.TryGetProperty(colonna.ToString(CultureInfo.InvariantCulture), out var cella)) return null;
        return cella.ValueKind switch
        {
            JsonValueKind.String => cella.GetString(),
            JsonValueKind.Number => cella.ToString(),
            JsonValueKind.Array => cella.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString()).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)),
            _ => null,
        };
    }

    /// <summary>
    /// Returns null when the cell is absent or its text does not parse with the invariant culture.
    /// </summary>
    public static DateTime? LeggiData(JsonElement riga, int colonna) =>
        DateTime.TryParse(LeggiStringa(riga, colonna), CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? data : null;
}
