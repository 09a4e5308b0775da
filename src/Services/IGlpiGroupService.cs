/*
 * Declares reads of GLPI groups, either all groups or those of one user ID.
 */
using Landelin.Glpi.Client.Models.Users;

namespace Landelin.Glpi.Client.Services;

public interface IGlpiGroupService
{
    Task<IReadOnlyList<GroupModel>> GetUserGroupsAsync(int userId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<GroupModel>> GetGroupsAsync(CancellationToken cancellationToken = default);
}
