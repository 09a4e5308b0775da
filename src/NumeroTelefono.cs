using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Landelin.Glpi.Client;

// Normalizzazione dei numeri di telefono e scomposizione dei campi che ne contengono più di uno.
//
// Solo cifre, un eventuale prefisso internazionale italiano rimosso, e il campo separato per i numeri che ne
// portano più di uno. Nessun campo finisce a GLPI — sono trasformazioni in memoria.
public static partial class NumeroTelefono
{
    [GeneratedRegex("^(3\\d{8,9}|0\\d{5,10}|[1-9]\\d{2,4})$")] private static partial Regex Valido();

    /// <summary>
    /// Stricter than Valido: a mobile of exactly 10 digits or a landline of 9 to 11, so a run of
    /// pieces closes only on a whole number.
    /// </summary>
    [GeneratedRegex("^(3\\d{9}|0\\d{8,10})$")] private static partial Regex Completo();

    [GeneratedRegex("\\D+")] private static partial Regex Pezzi();

    // La forma pulita del numero — le sole cifre — o null se non assomiglia a un numero.
    public static string? Normalizza(string grezzo)
    {
        var separati = Separa(grezzo);
        // An empty field, or one holding several numbers, also gives null.
        return separati is { Count: 1 } ? separati[0] : null;
    }

    // Il numero scomposto: un valore se ha il formato previsto, due o più se il campo ne contiene diversi,
    // vuoto se il campo è vuoto, null se non assomiglia a un numero. Il separatore è qualunque cosa non sia cifra.
    public static IReadOnlyList<string>? Separa(string grezzo)
    {
        if (string.IsNullOrWhiteSpace(grezzo))
        {
            return [];
        }

        // Con delle lettere non è un numero.
        if (grezzo.Any(char.IsLetter))
        {
            return null;
        }

        var cifre = SenzaPrefisso(NomeCanonico.SoloCifre(grezzo));
        // Short numbers of 3 to 5 digits pass only here, as the whole field, because Completo
        // never accepts them as pieces.
        if (EValido(cifre))
        {
            return [cifre];
        }

        return SeparaInPezzi(grezzo);
    }

    // I pezzi di cifre si accumulano finché non formano un numero completo. Se restano cifre che non
    // formano un numero, o non si trova nessun numero, il risultato è null.
    private static List<string>? SeparaInPezzi(string grezzo)
    {
        // Separators at either end leave empty strings, dropped here.
        var pezzi = Pezzi().Split(grezzo).Where(static p => p.Length > 0).ToList();

        var trovati = new List<string>();
        var cifre = string.Empty;

        for (var i = 0; i < pezzi.Count; i++)
        {
            // Il pezzo senza prefisso internazionale.
            var pezzoSenzaPrefisso = SenzaPrefisso(pezzi[i]);

            // L'ultimo pezzo, più corto del numero precedente e non completo, ne sostituisce le ultime cifre
            // e dà un altro numero: "0742368011/12" porta anche 0742368012.
            if (i == pezzi.Count - 1 && cifre.Length == 0 && trovati.Count > 0 &&
                pezzoSenzaPrefisso.Length < trovati[^1].Length && !ECompleto(pezzoSenzaPrefisso))
            {
                var precedente = trovati[^1];
                // "0742368011/12": the previous number 0742368011 loses its last 2 digits, giving
                // 07423680, then takes 12, giving 0742368012.
                trovati.Add(precedente[..^pezzoSenzaPrefisso.Length] + pezzoSenzaPrefisso);
                continue;
            }

            // Pieces split by spaces join up: "333 1234567 / 0742368011" gives 3331234567, then
            // 0742368011; a prefix written as its own piece ("+39 333 1234567") is dropped from the
            // joined digits.
            cifre = SenzaPrefisso(cifre + pezzoSenzaPrefisso);

            if (ECompleto(cifre))
            {
                trovati.Add(cifre);
                cifre = string.Empty;
            }
        }

        // Leftover digits reject the whole field rather than giving a partial list.
        if (cifre.Length > 0 || trovati.Count == 0)
        {
            return null;
        }

        // Repeats are dropped, keeping first-seen order.
        return [.. trovati.Distinct(StringComparer.Ordinal)];
    }

    // Senza il prefisso internazionale (0039 o 39), se ciò che resta è un numero valido. Il 39 si toglie solo
    // da almeno 11 cifre, così un cellulare di 10 cifre che comincia per 39 resta intero.
    private static string SenzaPrefisso(string cifre)
    {
        if (cifre.StartsWith("0039", StringComparison.Ordinal) && EValido(cifre[4..]))
        {
            return cifre[4..];
        }

        if (cifre.Length >= 11 && cifre.StartsWith("39", StringComparison.Ordinal) && EValido(cifre[2..]))
        {
            return cifre[2..];
        }

        return cifre;
    }

    private static bool EValido(string cifre) => Valido().IsMatch(cifre);

    private static bool ECompleto(string cifre) => Completo().IsMatch(cifre);

    // Un numero che comincia per zero è fisso.
    public static bool EFisso(string numero) => numero.StartsWith('0');
}
