namespace Landelin.Glpi.Client.Search;

/// <summary>
/// Sollevata quando la chiave non corrisponde ad alcuna searchoption dell'itemtype.
/// <c>listSearchOptions</c> restituisce solo le searchoption visibili al profilo in uso.
/// </summary>
public sealed class GlpiSearchOptionNotFoundException : Exception
{
    /// <summary>
    /// The message lists permissions first because the same key can be absent for one profile and
    /// present for another.
    /// </summary>
    public GlpiSearchOptionNotFoundException(string itemtype, string key)
        : base(
            $"Nessuna searchoption '{key}' su '{itemtype}' per il profilo in uso. " +
            "Verificare, nell'ordine: che il service account abbia i diritti di lettura sull'itemtype " +
            "(listSearchOptions e' filtrato dai permessi, quindi un campo esistente risulta assente se il " +
            "profilo non lo puo' vedere); e che il container del plugin Fields sia stato creato e abilitato " +
            "su questo itemtype.")
    {
        Itemtype = itemtype;
        Key = key;
    }

    public string Itemtype { get; }

    public string Key { get; }
}
