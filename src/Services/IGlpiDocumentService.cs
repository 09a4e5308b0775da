/*
 * Declares a single read of a GLPI document by its numeric ID.
 */
using Landelin.Glpi.Client.Models.Documents;

namespace Landelin.Glpi.Client.Services;

public interface IGlpiDocumentService
{
    Task<DocumentResponseModel> GetDocumentAsync(int documentId, CancellationToken cancellationToken = default);
}
