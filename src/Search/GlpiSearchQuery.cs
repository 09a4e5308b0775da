using System.Text;

namespace Landelin.Glpi.Client.Search;

/// <summary>
/// Query di una <c>search/{itemtype}</c>. Produce il percorso relativo della richiesta con la querystring:
/// lo stesso builder vale per gli itemtype standard e per quelli di Fields.
/// </summary>
public sealed class GlpiSearchQuery
{
    private readonly string _itemtype;
    private readonly List<Criterion> _criteria = [];
    private readonly List<int> _forceDisplay = [];

    /// <summary>
    /// Null means no range parameter is sent and the server default applies.
    /// </summary>
    private (int Start, int End)? _range;
    private int? _sortField;
    private SortOrder _sortOrder;
    private bool _uidColumns;
    /// <summary>
    /// Nullable so rawdata is sent only when set, explicitly true or false; unset sends nothing.
    /// </summary>
    private bool? _rawData;

    private GlpiSearchQuery(string itemtype)
    {
        if (string.IsNullOrWhiteSpace(itemtype))
        {
            throw new ArgumentException("L'itemtype e' obbligatorio.", nameof(itemtype));
        }

        _itemtype = itemtype;
    }

    /// <summary>
    /// Punto di ingresso per creare una query.
    /// L'itemtype ammette sia quelli standard sia quelli del plugin Fields.
    /// </summary>
    public static GlpiSearchQuery For(string itemtype)
    {
        return new GlpiSearchQuery(itemtype);
    }

    /// <summary>
    /// Primo criterio della ricerca: <c>criteria[0]</c> non ha l'operatore <c>link</c>.
    /// </summary>
    public GlpiSearchQuery Where(int field, SearchType searchType, string? value = null)
    {
        // Only the first criterion may lack a link, so Where is allowed once and only before any
        // And or Or.
        if (_criteria.Count > 0)
        {
            throw new InvalidOperationException(
                "Where definisce il primo criterio: usare And o Or per quelli successivi.");
        }

        _criteria.Add(new Criterion(field, searchType, value, Link: null));

        return this;
    }

    /// <summary>
    /// Criterio in AND rispetto al precedente.
    /// </summary>
    public GlpiSearchQuery And(int field, SearchType searchType, string? value = null)
    {
        return AddLinked(field, searchType, value, SearchLink.And);
    }

    /// <summary>
    /// Criterio in OR rispetto al precedente.
    /// </summary>
    public GlpiSearchQuery Or(int field, SearchType searchType, string? value = null)
    {
        return AddLinked(field, searchType, value, SearchLink.Or);
    }

    /// <summary>
    /// Criterio in AND NOT rispetto al precedente.
    /// </summary>
    public GlpiSearchQuery AndNot(int field, SearchType searchType, string? value = null)
    {
        return AddLinked(field, searchType, value, SearchLink.AndNot);
    }

    /// <summary>
    /// Searchoption da includere nell'output a prescindere dalla selezione nell'interfaccia GLPI.
    /// </summary>
    public GlpiSearchQuery Display(params int[] fields)
    {
        // Duplicates are dropped while first-seen order is kept, so forcedisplay indexes stay
        // contiguous.
        foreach (var field in fields)
        {
            if (!_forceDisplay.Contains(field))
            {
                _forceDisplay.Add(field);
            }
        }

        return this;
    }

    /// <summary>
    /// Range dei risultati, nella forma <c>inizio-fine</c>.
    /// </summary>
    public GlpiSearchQuery Range(int start, int end)
    {
        // Both bounds are inclusive and start may equal end, so Range(0, 0) asks for one row.
        if (start < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(start), start, "L'inizio del range non puo' essere negativo.");
        }

        if (end < start)
        {
            throw new ArgumentOutOfRangeException(nameof(end), end, "La fine del range non puo' precedere l'inizio.");
        }

        _range = (start, end);

        return this;
    }

    public GlpiSearchQuery SortBy(int field, SortOrder order = SortOrder.Asc)
    {
        // Calling again replaces the previous sort; only one sort field is emitted.
        _sortField = field;
        _sortOrder = order;

        return this;
    }

    /// <summary>
    /// Equivalente a <c>uid_cols=true</c>: colonne identificate per uid invece che per numero.
    /// </summary>
    public GlpiSearchQuery WithUidColumns(bool enabled = true)
    {
        _uidColumns = enabled;

        return this;
    }

    /// <summary>
    /// Imposta il parametro <c>rawdata</c> della ricerca.
    /// </summary>
    public GlpiSearchQuery WithRawData(bool enabled = true)
    {
        _rawData = enabled;

        return this;
    }

    /// <summary>
    /// Costruisce il percorso <c>search/{itemtype}</c> seguito dalla querystring della ricerca.
    /// </summary>
    public string Build()
    {
        var builder = new StringBuilder("search/").Append(_itemtype).Append('?');
        var first = true;

        for (var i = 0; i < _criteria.Count; i++)
        {
            var criterion = _criteria[i];

            Append(builder, ref first, $"criteria[{i}][field]", criterion.Field.ToString());
            Append(builder, ref first, $"criteria[{i}][searchtype]", criterion.SearchType.ToGlpi());
            // A null value is sent as an empty value, since searchtypes like empty still expect
            // the key present.
            Append(builder, ref first, $"criteria[{i}][value]", criterion.Value ?? string.Empty);

            if (criterion.Link is { } link)
            {
                // Indexes follow insertion order, so criteria[0] never has a link, as Where
                // enforces.
                Append(builder, ref first, $"criteria[{i}][link]", link.ToGlpi());
            }
        }

        for (var i = 0; i < _forceDisplay.Count; i++)
        {
            Append(builder, ref first, $"forcedisplay[{i}]", _forceDisplay[i].ToString());
        }

        // For Range(0, 49) this emits range=0-49.
        if (_range is { } rangeValue)
        {
            Append(builder, ref first, "range", $"{rangeValue.Start}-{rangeValue.End}");
        }

        if (_sortField is { } sortField)
        {
            Append(builder, ref first, "sort", sortField.ToString());
            // Order is emitted only alongside sort, so setting order without a field does nothing.
            Append(builder, ref first, "order", _sortOrder.ToGlpi());
        }

        if (_uidColumns)
        {
            Append(builder, ref first, "uid_cols", "true");
        }

        if (_rawData is { } rawData)
        {
            Append(builder, ref first, "rawdata", rawData ? "true" : "false");
        }

        return builder.ToString();
    }

    public override string ToString()
    {
        return Build();
    }

    private GlpiSearchQuery AddLinked(int field, SearchType searchType, string? value, SearchLink link)
    {
        if (_criteria.Count == 0)
        {
            throw new InvalidOperationException("Il primo criterio va aggiunto con Where.");
        }

        _criteria.Add(new Criterion(field, searchType, value, link));

        return this;
    }

    private static void Append(StringBuilder builder, ref bool first, string key, string value)
    {
        if (!first)
        {
            builder.Append('&');
        }

        // Only the value is escaped; keys keep their literal brackets, and "AND NOT" becomes
        // AND%20NOT.
        builder.Append(key).Append('=').Append(Uri.EscapeDataString(value));
        first = false;
    }

    private readonly record struct Criterion(
        int Field,
        SearchType SearchType,
        string? Value,
        SearchLink? Link);
}
