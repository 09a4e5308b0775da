/*
 * Fetches one GLPI Document by id as a typed metadata model through the shared API client.
 */
using System.Threading;
using System.Threading.Tasks;
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Documents;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services;

/// <summary>Lettura documenti GLPI come metadati tipizzati.</summary>
public sealed class GlpiDocumentService : GlpiServiceBase, IGlpiDocumentService
{
    public GlpiDocumentService(GlpiHttpClient client, ILogger<GlpiDocumentService> logger)
        : base(client, logger)
    {
    }

    /// <summary>
    /// The id goes straight into the relative path, so 42 requests Document/42. A null response is
    /// returned as is.
    /// </summary>
    public Task<DocumentResponseModel?> GetDocumentAsync(int documentId, CancellationToken cancellationToken = default) =>
        Client.GetAsync<DocumentResponseModel>($"Document/{documentId}", cancellationToken);
}
