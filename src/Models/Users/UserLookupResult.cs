/*
 * Holds one looked-up user and builds a readable display name.
 */
using System.Linq;

namespace Landelin.Glpi.Client.Models.Users;

public sealed record UserLookupResult(int Id, string? Login, string? Surname, string? FirstName, string? Email)
{
    /// <summary>
    /// Joins the non-blank surname and first name with a space; if both are blank, uses Login, else
    /// "#42" for Id 42.
    /// </summary>
    public string DisplayName => string.Join(' ',
        new[] { Surname, FirstName }.Where(p => !string.IsNullOrWhiteSpace(p))) is { Length: > 0 } n
        ? n
        : Login ?? $"#{Id}";
}
