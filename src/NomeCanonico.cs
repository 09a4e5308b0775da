namespace Landelin.Glpi.Client;

/// <summary>
/// Normalizzazione e confronto canonici dei nomi GLPI.
/// </summary>
/// <remarks>
/// <para>
/// GLPI confronta i nomi senza distinguere maiuscolo e minuscolo e senza
/// dare peso agli spazi ridondanti. Un confronto banale produce quindi
/// falsi negativi (<c>"ALFA SRL"</c> contro <c>"Alfa  Srl"</c>) e alimenta
/// elenchi di aziende già presenti su GLPI che si ripresentano a ogni
/// sincronizzazione.
/// </para>
/// <para>
/// La normalizzazione replica, per quanto possibile, la logica di GLPI:
/// maiuscolo e spazi collassati. Le stesse funzioni vanno usate sia per
/// ripulire un campo prima di un salvataggio, sia per confrontarlo con il
/// catalogo.
/// </para>
/// </remarks>
public static class NomeCanonico
{
    /// <summary>
    /// Porta un nome al formato canonico: maiuscolo invariante,
    /// spazi collassati e rimossi ai lati.
    /// </summary>
    /// <param name="valore">Nome da normalizzare; <see langword="null"/> è trattato come stringa vuota.</param>
    public static string Normalizza(string? valore)
    {
        // Null, empty and blank inputs all become empty, so any two of them coincide.
        if (string.IsNullOrWhiteSpace(valore))
        {
            return string.Empty;
        }

        // Only the space character separates words, so "Alfa\tSrl" stays one word. A tab
        // surrounded by spaces is trimmed away. For example, "  alfa   srl " becomes "ALFA SRL".
        return string.Join(' ', valore.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .ToUpperInvariant();
    }

    /// <summary>
    /// Confronta due nomi nel modo in cui lo fa GLPI: senza distinzione fra
    /// maiuscolo e minuscolo e ignorando gli spazi ridondanti.
    /// </summary>
    public static bool Coincidono(string? primo, string? secondo)
    {
        // Ordinal is enough because both sides are already upper-cased invariantly.
        return string.Equals(Normalizza(primo), Normalizza(secondo), StringComparison.Ordinal);
    }

    /// <summary>
    /// Estrae le sole cifre di un valore, per canonicalizzare numeri lasciati
    /// con separatori arbitrari (P.IVA scritta <c>"12345-678901"</c> invece di
    /// undici cifre consecutive).
    /// </summary>
    public static string SoloCifre(string? valore)
    {
        // char.IsDigit also accepts non-ASCII decimal digits. For example, "12345-678901" becomes
        // "12345678901".
        return valore is null ? string.Empty : new string(valore.Where(char.IsDigit).ToArray());
    }
}
