/*
 * Declares the asynchronous user operations: fetching one user by name or id, listing users and
 * their emails, creating and editing users, and several searches. Some searches return the whole
 * search envelope and others a flat list. Each method accepts an optional CancellationToken.
 */
using Landelin.Glpi.Client.Models.Common;
using Landelin.Glpi.Client.Models.Users;

namespace Landelin.Glpi.Client.Services;

public interface IGlpiUserService
{
    Task<UserModel?> GetUserAsync(string name, CancellationToken cancellationToken = default);

    Task<UserModel?> GetUserByIdAsync(int userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The massimo defaults differ by method: 2000 here and in SearchUsersWithFieldsAsync, 5000 for
    /// emails and 20 for SearchUsersAsync.
    /// </summary>
    Task<IReadOnlyList<UserModel>> GetUsersAsync(int massimo = 2000, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<UserEmailModel>> GetUserEmailsAsync(int massimo = 5000, CancellationToken cancellationToken = default);

    /// <summary>
    /// The mail is passed apart from the request model, and success is reported as a bool.
    /// </summary>
    Task<bool> CreateUserAsync(UserCreateRequest user, string userMail, CancellationToken cancellationToken = default);

    Task<bool> EditUserAsync(UserEditRoot user, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<UserSearchResponseDetailModel>> SearchUsersWithFieldsAsync(int massimo = 2000, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike GetUserByIdAsync, this returns the search envelope rather than a single nullable
    /// model.
    /// </summary>
    Task<SearchResponseModel<UserSearchResponseDetailModel>> SearchUserAsync(int userId, CancellationToken cancellationToken = default);

    Task<SearchResponseModel<UserSearchResponseDetailModel>> SearchUserByUsernameAsync(string username, CancellationToken cancellationToken = default);

    /// <summary>
    /// ancheEmail defaults to false and massimo to 20.
    /// </summary>
    Task<IReadOnlyList<UserLookupResult>> SearchUsersAsync(
        string testo,
        bool ancheEmail = false,
        int massimo = 20,
        CancellationToken cancellationToken = default
    );
}
