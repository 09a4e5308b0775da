/*
 * Reads GLPI groups in one of two ways. All groups come through the base class's paginated reader,
 * or a user's groups come from reading that user's Group_User links and then fetching each linked
 * group by id.
 */
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Users;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services;

public sealed class GlpiGroupService : GlpiServiceBase, IGlpiGroupService
{
    private const int AmpiezzaPagina = 200;

    /// <summary>
    /// Limite del paginatore: una lettura integrale si ferma qui invece di proseguire.
    /// </summary>
    private const int PagineMassime = 50;

    public GlpiGroupService(GlpiHttpClient client, ILogger<GlpiGroupService> logger)
        : base(client, logger)
    {
    }

    public async Task<IReadOnlyList<GroupModel>> GetUserGroupsAsync(int userId, CancellationToken cancellationToken = default)
    {
        // Non-positive ids return an empty list without any request.
        if (userId <= 0)
        {
            return [];
        }

        var legami = await OrFallbackAsync(
                () => Client.GetAsync<List<GroupUserModel>>($"User/{userId}/Group_User", cancellationToken),
                null, $"Lettura dei gruppi dell'utente {userId}")
            .ConfigureAwait(false);

        if (legami is null || legami.Count <= 0)
        {
            return [];
        }

        var gruppi = new List<GroupModel>(legami.Count);
        // Zero or negative group ids are dropped, and duplicates are fetched once. For example,
        // links with GroupId 4, 4, 0 and 7 lead to requests for Group/4 and Group/7 only, made one
        // at a time.
        foreach (var id in legami.Select(a => a.GroupId).Where(id => id > 0).Distinct())
        {
            // Cancellation is checked before each group request; a group read that yields null is
            // skipped rather than ending the loop.
            cancellationToken.ThrowIfCancellationRequested();
            var gruppo = await OrFallbackAsync(
                    () => Client.GetAsync<GroupModel>($"Group/{id}", cancellationToken),
                    null, $"Lettura del gruppo {id}")
                .ConfigureAwait(false);
            if (gruppo is not null)
            {
                gruppi.Add(gruppo);
            }
        }

        return gruppi;
    }

    public async Task<IReadOnlyList<GroupModel>> GetGroupsAsync(CancellationToken cancellationToken = default)
        => await LeggiPaginatoAsync<GroupModel>("Group", AmpiezzaPagina, PagineMassime,
            "Elenco gruppi", cancellationToken).ConfigureAwait(false);
}
