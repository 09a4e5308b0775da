namespace Landelin.Glpi.Client.Search;

/// <summary>Operatore logico tra criteri di ricerca GLPI.</summary>
public enum SearchLink
{
    /// <summary>
    /// Member order matters if these are ever converted by numeric value. Add new members at the
    /// end.
    /// </summary>
    And,
    Or,
    AndNot,
    OrNot
}

/// <summary>Tipo di confronto supportato nei criteri di ricerca GLPI.</summary>
public enum SearchType
{
    /// <summary>
    /// Empty takes no comparison value.
    /// </summary>
    Contains,
    NotContains,
    Equals,
    NotEquals,
    LessThan,
    MoreThan,
    Under,
    NotUnder,
    BeginsWith,
    EndsWith,
    Empty
}

/// <summary>Ordinamento dei risultati di ricerca.</summary>
public enum SortOrder
{
    Asc,
    Desc
}
