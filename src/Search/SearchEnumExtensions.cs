/*
 * Turns the search enums into the tokens written into a search querystring; GlpiSearchQuery.Build
 * calls these while appending criteria, links and sort order.
 */
namespace Landelin.Glpi.Client.Search;

/// <summary>
/// Token attesi da GLPI nella querystring di una search.
/// </summary>
internal static class SearchEnumExtensions
{
    public static string ToGlpi(this SearchType value)
    {
        // Each member maps to a lowercase token; a value with no arm, such as a cast integer,
        // throws rather than emitting an unknown token.
        return value switch
        {
            SearchType.Contains => "contains",
            SearchType.NotContains => "notcontains",
            SearchType.Equals => "equals",
            SearchType.NotEquals => "notequals",
            SearchType.LessThan => "lessthan",
            SearchType.MoreThan => "morethan",
            SearchType.Under => "under",
            SearchType.NotUnder => "notunder",
            SearchType.BeginsWith => "beginswith",
            SearchType.EndsWith => "endswith",
            SearchType.Empty => "empty",
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, "SearchType non gestito."),
        };
    }

    public static string ToGlpi(this SearchLink value)
    {
        // Some link tokens contain a space, as in AND NOT; Build's Uri.EscapeDataString turns it
        // into %20.
        return value switch
        {
            SearchLink.And => "AND",
            SearchLink.Or => "OR",
            SearchLink.AndNot => "AND NOT",
            SearchLink.OrNot => "OR NOT",
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, "SearchLink non gestito."),
        };
    }

    public static string ToGlpi(this SortOrder value)
    {
        // Any value other than Desc, even an undefined one, yields ASC.
        return value == SortOrder.Desc ? "DESC" : "ASC";
    }
}
