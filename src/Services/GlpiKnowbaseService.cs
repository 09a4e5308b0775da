using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Knowbase;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Implementazione di <see cref="IGlpiKnowbaseService"/> sopra
/// <see cref="GlpiHttpClient"/>.
/// </summary>
public sealed class GlpiKnowbaseService : GlpiServiceBase, IGlpiKnowbaseService
{
    /// <summary>Crea il servizio.</summary>
    public GlpiKnowbaseService(GlpiHttpClient client, ILogger<GlpiKnowbaseService> logger)
        : base(client, logger)
    {
    }

    /// <inheritdoc />
    public Task<KnowbaseItemModel?> GetKnowbaseItemAsync(
        int knowbaseItemId,
        CancellationToken cancellationToken = default)
        => OrFallbackAsync(
            () => Client.GetAsync<KnowbaseItemModel>(
                $"KnowbaseItem/{knowbaseItemId}",
                cancellationToken),
            null,
            $"Lettura dell'articolo KB {knowbaseItemId}");
}
