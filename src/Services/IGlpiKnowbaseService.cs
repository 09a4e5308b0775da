using Landelin.Glpi.Client.Models.Knowbase;
using Landelin.Glpi.Client.Models.Common;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Base di Conoscenza GLPI (<c>/apirest.php/KnowbaseItem</c>).
/// </summary>
public interface IGlpiKnowbaseService
{
    /// <summary>
    /// Legge il contenuto di una voce della Base di Conoscenza GLPI, incluso
    /// <see cref="KnowbaseItemModel.Answer"/>.
    /// </summary>
    Task<KnowbaseItemModel> GetKnowbaseItemAsync(int knowbaseItemId, CancellationToken cancellationToken = default);
}
