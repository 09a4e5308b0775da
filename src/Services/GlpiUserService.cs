/*
 * Exposes GLPI user operations on top of the injected HTTP client and search-option catalog,
 * holding no mutable state beyond those dependencies. Free-text people search resolves column
 * numbers by uid through the catalog, builds a GlpiSearchQuery and reads the raw rows through
 * RigheRicerca. Other methods read users and emails directly in one capped page, or post search
 * payloads filtered on fixed columns 2 and 1. Creation takes two calls in order: the user POST
 * first, then a UserEmail POST that needs the id it returned.
 */
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Common;
using Landelin.Glpi.Client.Models.Users;
using Landelin.Glpi.Client.Search;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Landelin.Glpi.Client.Services;

/// <summary>
/// Service per la gestione degli utenti GLPI.
/// </summary>
public sealed class GlpiUserService : GlpiServiceBase, IGlpiUserService
{
    // Campi aggiuntivi letti dalla ricerca
    private static readonly List<int> UserExtraFieldsDisplay =
    [
        76678, 76679, 76680, 76681, 76697, 76700, 76701, 76702, 76703, 76704,
        76705, 76706, 76707, 76708
    ];

    /// <summary>
    /// Each uid is looked up under itemtype "User"; the email uid only when the caller asks for
    /// email matching.
    /// </summary>
    private const string UidCognome = "User.realname";
    private const string UidNome = "User.firstname";
    private const string UidEmail = "User.UserEmail.email";
    /// <summary>
    /// These two column numbers skip the catalog and are used directly as row keys, criteria fields
    /// and sort column.
    /// </summary>
    private const int ColonnaId = 2;
    private const int ColonnaLogin = 1;

    /// <summary>
    /// Resolves uids to per-instance numeric column ids; queried on every SearchUsersAsync call.
    /// </summary>
    private readonly IGlpiSearchOptionCatalog _catalogo;

    public GlpiUserService(GlpiHttpClient client, IGlpiSearchOptionCatalog catalogo, ILogger<GlpiUserService> logger)
        : base(client, logger)
    {
        _catalogo = catalogo;
    }

    /// <summary>
    /// Cerca persone per testo nel cognome, nel nome e, a richiesta, nell'email.
    /// Il match e' <c>contains</c> sul testo intero, in OR sui campi diversi.
    /// </summary>
    public async Task<IReadOnlyList<UserLookupResult>> SearchUsersAsync(string testo,
        bool ancheEmail = false, int massimo = 20, CancellationToken cancellationToken = default)
    {
        // Null becomes empty and whitespace is trimmed, so " a " gives "a", length 1, and returns
        // an empty list without any HTTP call.
        var cercato = testo?.Trim() ?? string.Empty;
        if (cercato.Length < 2 || massimo <= 0)
        {
            return Array.Empty<UserLookupResult>();
        }

        // Searchoption per uid: i numeri variano da istanza a istanza.
        var cognome = await _catalogo.FindAsync("User", UidCognome, cancellationToken).ConfigureAwait(false);
        var nome = await _catalogo.FindAsync("User", UidNome, cancellationToken).ConfigureAwait(false);
        // When email is not requested it stays null, so it is left out of both the criteria and
        // the result.
        var email = ancheEmail ? await _catalogo.FindAsync("User", UidEmail, cancellationToken).ConfigureAwait(false) : null;

        // Only when all three are unresolved does the search give up; one resolved option is
        // enough to proceed.
        if (cognome is null && nome is null && email is null)
        {
            Logger.LogWarning("Ricerca persone non disponibile: nessuna delle searchoption {Cognome}, {Nome}, {Email} e' visibile al service account.",
                UidCognome, UidNome, UidEmail);
            return Array.Empty<UserLookupResult>();
        }

        // Keeps the order surname, first name, email; if the first-name option is missing, the
        // list is [surname id, email id].
        var coperti = new[] { cognome, nome, email }.Where(o => o is not null).Select(o => o!.Id).ToList();

        var query = GlpiSearchQuery.For("User");
        var prima = true;
        foreach (var coperto in coperti)
        {
            // The first criterion goes through Where and every later one through Or, so the text
            // matches if any field contains it.
            if (prima) { query.Where(coperto, SearchType.Contains, cercato); prima = false; }
            else query.Or(coperto, SearchType.Contains, cercato);
        }

        // Id e Login sono sempre le colonne 2 e 1; seguono le colonne cercate.
        var display = new[] { ColonnaId, ColonnaLogin }.Concat(coperti).ToArray();
        // The range end is massimo - 1, so at most massimo rows come back, for example 20 gives
        // 0-19.
        var url = query.Display(display).Range(0, massimo - 1).Build();

        // Read as raw JSON because the row keys are column numbers that depend on the catalog.
        var risposta = await Client.GetAsync<JsonElement>(url, cancellationToken).ConfigureAwait(false);
        var persone = new List<UserLookupResult>();

        foreach (var riga in RigheRicerca.Righe(risposta))
        {
            var id = RigheRicerca.LeggiInt(riga, ColonnaId);
            // Rows without a positive id are dropped.
            if (id <= 0) continue;

            // A field whose option did not resolve is set to null rather than read from the row.
            persone.Add(new UserLookupResult(
                id,
                RigheRicerca.LeggiStringa(riga, ColonnaLogin),
                cognome is null ? null : RigheRicerca.LeggiStringa(riga, cognome.Id),
                nome is null ? null : RigheRicerca.LeggiStringa(riga, nome.Id),
                email is null ? null : RigheRicerca.LeggiStringa(riga, email.Id)));
        }

        return persone;
    }
    
    public async Task<UserModel?> GetUserAsync(string name, CancellationToken cancellationToken = default)
    {
        // A null or blank name returns null with no request.
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        var utentiTrovati = await Client.GetAsync<List<UserModel>>($"User?searchText[name]={GlpiHttpClient.Escape(name)}", cancellationToken).ConfigureAwait(false);
        // Only an entry whose Name is equal to name with case-sensitive ordinal comparison is
        // returned; null when none matches or the response is null.
        return utentiTrovati?.FirstOrDefault(x => x.Name == name);
    }

    public async Task<UserModel?> GetUserByIdAsync(int userId, CancellationToken cancellationToken = default)
    {
        // Only zero short-circuits; negative ids are still sent to the server.
        if (userId == 0)
        {
            return null;
        }

        return await Client.GetAsync<UserModel>($"User/{userId}", cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> CreateUserAsync(UserCreateRequest user, string userMail, CancellationToken cancellationToken = default)
    {
        // Prima creo lo user
        var userCreatedResponse = await Client.PostAsync<UserCreateRequest, GLPIGenericResponseModel>("User", user, cancellationToken).ConfigureAwait(false);
        // A null response or an id of zero or less stops here, so no email record is created for a
        // failed user.
        if ((userCreatedResponse?.Id ?? 0) <= 0)
        {
            Logger.LogWarning("Creazione utente non riuscita: GLPI non ha restituito un id valido.");
            return false;
        }

        // Poi provvedo alla creazione della mail
        return await CreateUserMailAsync(userMail, userCreatedResponse!.Id, cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> EditUserAsync(UserEditRoot user, CancellationToken cancellationToken = default)
    {
        try
        {
            // The response body is ignored; success means no exception was thrown.
            await Client.PutAsync<UserEditRoot, object>("User", user, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (GlpiApiException ex)
        {
            // Only GlpiApiException becomes false; any other exception propagates to the caller.
            Logger.LogError(ex, "EditUser non riuscita: {Body}", ex.RawBody);
            return false;
        }
    }

    public async Task<IReadOnlyList<UserModel>> GetUsersAsync(int massimo = 2000, CancellationToken cancellationToken = default)
    {
        if (massimo <= 0)
        {
            return Array.Empty<UserModel>();
        }

        // Pagina unica, limitata a "massimo": niente giri infiniti sulla GLPI.
        var url = $"User?range=0-{massimo - 1}";
        // One page only, so users beyond massimo are never fetched; a null response becomes an
        // empty list.
        return await Client.GetAsync<List<UserModel>>(url, cancellationToken).ConfigureAwait(false) ?? new List<UserModel>();
    }

    public async Task<IReadOnlyList<UserEmailModel>> GetUserEmailsAsync(int massimo = 5000, CancellationToken cancellationToken = default)
    {
        if (massimo <= 0)
        {
            return Array.Empty<UserEmailModel>();
        }

        // Pagina unica, limitata a "massimo": niente giri infiniti sulla GLPI.
        var url = $"UserEmail?range=0-{massimo - 1}";
        // Same single capped page as GetUsersAsync, with a default cap of 5000.
        return await Client.GetAsync<List<UserEmailModel>>(url, cancellationToken).ConfigureAwait(false) ?? new List<UserEmailModel>();
    }

    public async Task<IReadOnlyList<UserSearchResponseDetailModel>> SearchUsersWithFieldsAsync(int massimo = 2000, CancellationToken cancellationToken = default)
    {
        if (massimo <= 0)
        {
            return Array.Empty<UserSearchResponseDetailModel>();
        }

        // La searchOption 2 e' la chiave dell'utente (Id nel risultato).
        var endpoint = GlpiSearchQuery.For("User")
            .Display(UserExtraFieldsDisplay.ToArray())
            .Range(0, massimo - 1)
            .SortBy(ColonnaId, SortOrder.Asc)
            .Build();

        // Deserialized into the typed model, unlike SearchUsersAsync, because the displayed
        // columns are fixed.
        var risposta = await Client.GetAsync<SearchResponseModel<UserSearchResponseDetailModel>>(endpoint, cancellationToken).ConfigureAwait(false);

        if (risposta is null)
        {
            return Array.Empty<UserSearchResponseDetailModel>();
        }

        // A total above the cap means the list was truncated; the partial data is still returned
        // after the warning.
        if (risposta.TotalCount > massimo)
        {
            Logger.LogWarning("Letti {Letti} utenti su {Totale}: il tetto e' stato raggiunto.",
                risposta.Data.Count, risposta.TotalCount);
        }

        return risposta.Data;
    }

    /// <summary>
    /// Returns the client task directly; the criterion is column 2 equal to userId, sorted
    /// ascending on column 2, with the extra fields displayed, and userId is not validated.
    /// </summary>
    public Task<SearchResponseModel<UserSearchResponseDetailModel>?> SearchUserAsync(int userId, CancellationToken cancellationToken = default)
    {
        // Lo user viene filtrato per id e restituito insieme ai campi aggiuntivi, cosi'
        // i dati puntuali arrivano nella stessa risposta.
        var request = new SearchRequestPayload(
        [
            new CriteriaModel(ColonnaId.ToString(), "equals", userId.ToString())
        ], ColonnaId, "ASC", UserExtraFieldsDisplay);

        return Client.PostAsync<SearchRequestPayload, SearchResponseModel<UserSearchResponseDetailModel>>("search/User/", request, cancellationToken);
    }

    /// <summary>
    /// Same payload shape as SearchUserAsync but matching column 1 with "equals" against username,
    /// which is passed unchecked.
    /// </summary>
    public Task<SearchResponseModel<UserSearchResponseDetailModel>?> SearchUserByUsernameAsync(string username, CancellationToken cancellationToken = default)
    {
        // Mi interessa l'utente di un username: dettaglio completo, con campi aggiuntivi
        var request = new SearchRequestPayload(
        [
            new CriteriaModel(ColonnaLogin.ToString(), "equals", username)
        ], ColonnaId, "ASC", UserExtraFieldsDisplay);

        return Client.PostAsync<SearchRequestPayload, SearchResponseModel<UserSearchResponseDetailModel>>("search/User/", request, cancellationToken);
    }

    #region Private

    private async Task<bool> CreateUserMailAsync(string? userMail, int userId, CancellationToken cancellationToken)
    {
        // userMail is passed through unchanged, even when null.
        var input = new UserEmailCreateInputRequest(userMail, userId, 1, 0);
        var request = new UserEmailCreateRequest(input);

        var response = await Client.PostAsync<UserEmailCreateRequest, GLPIGenericResponseModel>("UserEmail", request, cancellationToken).ConfigureAwait(false);
        // True only when the response is non-null and carries a positive id.
        return response?.Id > 0;
    }

    #endregion
}
