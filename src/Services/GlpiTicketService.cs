using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Common;
using Landelin.Glpi.Client.Models.Tickets;
using Landelin.Glpi.Client.Models.Users;
using Landelin.Glpi.Client.Search;
using Microsoft.Extensions.Logging;

namespace Landelin.Glpi.Client.Services
{
  /// <summary>
  /// Implementation of <see cref="IGlpiTicketService"/> for GLPI tickets.
  /// </summary>
  public sealed class GlpiTicketService : GlpiServiceBase, IGlpiTicketService
  {
    /// <summary>Colonne del search engine mostrate per i ticket.</summary>
    private static readonly List<int> TicketDisplayFields = [FieldTechnician, ColonnaStato, 17, 18, 19, 21, 45, 64, 72, 52];

    /// <summary>Colonne della ricerca diretta più quelle aggiuntive usate da <see cref="SearchAllTicketsAsync"/>.</summary>
    private static readonly List<int> BulkTicketDisplayFields = [.. TicketDisplayFields, 14, FieldCreationDate, 16, 8, 7];

    /// <summary>Campi del search engine dei ticket usati nei criteri e nell'ordinamento.</summary>
    private const int FieldTicketId = 2;
    private const int FieldRequesterEmail = 76668;
    private const int FieldCreationDate = 15;

    private const int BulkPageSize = 500;

    /// <summary>Campo "assegnato a" (Ticket ↔ User) della searchoption del ticket e azione di aggiunta relazione.</summary>
    private const int FieldTechnician = 5;
    private const int LogActionAddRelation = 15;
    private const int LogPageSize = 200;

    private readonly IGlpiUserService _userService;

    // Colonne della riga di ricerca.
    private const int ColonnaId = 2;
    private const int ColonnaOggetto = 1;
    private const int ColonnaApertura = 15;
    private const int ColonnaStato = 12;

    // Uid della search option "richiedente" di un ticket: è il legame tra il catalogo GLPI e il criterio.
    private const string UidRichiedente = "Ticket.Ticket_User.User.name";
    private readonly IGlpiSearchOptionCatalog _catalogo;
    private readonly Microsoft.Extensions.Options.IOptions<GlpiOptions> _opzioni;
    /// <summary>
    /// 0 until the first requester search has started its field check, then 1; it is changed only
    /// through Interlocked.
    /// </summary>
    private int _richiedenteVerificato;

    /// <summary>
    /// Initializes a new instance of the <see cref="GlpiTicketService"/> class.
    /// </summary>
    /// <param name="client">The configured GLPI HTTP client.</param>
    /// <param name="userService">The user service used to resolve ticket-validator usernames.</param>
    /// <param name="logger">The service logger.</param>
    public GlpiTicketService(GlpiHttpClient client, IGlpiUserService userService, IGlpiSearchOptionCatalog catalogo, Microsoft.Extensions.Options.IOptions<GlpiOptions> opzioni, ILogger<GlpiTicketService> logger)
        : base(client, logger)
    {
      _userService = userService;
      _catalogo = catalogo;
      _opzioni = opzioni;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<RequesterTicket>> SearchTicketsByRequesterAsync(int requesterId, int massimo = 50, CancellationToken cancellationToken = default)
    {
      // Non-positive input returns an empty list with no request and no field check.
      if (requesterId <= 0 || massimo <= 0)
      {
        return [];
      }
      var campo = _opzioni.Value.TicketRequesterFieldId;
      // Awaited before the query, so the first search logs any field mismatch before its results
      // come back.
      await VerificaRichiedenteAsync(campo, cancellationToken).ConfigureAwait(false);
      var path = GlpiSearchQuery.For("Ticket")
          .Where(campo, SearchType.Equals, requesterId.ToString(CultureInfo.InvariantCulture))
          .Display(ColonnaId, ColonnaOggetto, ColonnaApertura, ColonnaStato)
          .SortBy(ColonnaApertura, SortOrder.Desc)
          .Range(0, massimo - 1)
          .Build();
      var risposta = await Client.GetAsync<JsonElement>(path, cancellationToken).ConfigureAwait(false);
      var righe = new List<RequesterTicket>();
      foreach (var riga in RigheRicerca.Righe(risposta))
      {
        var id = RigheRicerca.LeggiInt(riga, ColonnaId);
        // Rows without a positive id are dropped.
        if (id > 0)
        {
          righe.Add(new RequesterTicket(id, RigheRicerca.LeggiStringa(riga, ColonnaOggetto), RigheRicerca.LeggiData(riga, ColonnaApertura), RigheRicerca.LeggiStringa(riga, ColonnaStato)));
        }
      }
      // Sorted again locally by opening date; a missing date sorts last.
      return [.. righe.OrderByDescending(static x => x.OpenedAt ?? DateTime.MinValue)];
    }

    /// <summary>
    /// Verifica una volta sola, alla prima ricerca, che il campo configurato per il richiedente
    /// corrisponda davvero a <c>Ticket_User.User.name</c> nel catalogo di questa istanza.
    /// L'id della search option dipende dalla versione di GLPI: un campo sbagliato non fallisce,
    /// restituisce semplicemente zero ticket e nessuno capisce perché. Qui lo si segnala subito nel log.
    /// </summary>
    private async Task VerificaRichiedenteAsync(int campo, CancellationToken cancellationToken)
    {
      // Exchange sets the flag before the catalog is read, so concurrent first calls check only
      // once. A failed or mismatched check is logged and never retried for the life of this
      // instance.
      if (Interlocked.Exchange(ref _richiedenteVerificato, 1) == 1)
      {
        return;
      }
      // A catalog read failure falls back to an empty list, which ends in the "does not exist"
      // warning instead of an exception, so the ticket search still runs.
      var trovato = (await OrFallbackAsync(
          () => _catalogo.GetAllAsync("Ticket", cancellationToken),
          [],
          "Lettura delle searchoption dei ticket").ConfigureAwait(false))
          .FirstOrDefault(o => o.Id == campo);
      if (trovato is null)
      {
        Logger.LogWarning("La searchoption {Campo} del richiedente non esiste su questa istanza: l'elenco dei ticket per persona non sara' affidabile.", campo);
        return;
      }
      // Uids are compared ordinally because they are fixed identifiers. A mismatch only logs: the
      // search still runs with the configured field.
      if (!string.Equals(trovato.Uid, UidRichiedente, StringComparison.Ordinal))
      {
        Logger.LogWarning("La searchoption {Campo} ha uid '{Trovato}' invece di '{Atteso}': l'istanza ha rinumerato i campi e i ticket verrebbero filtrati sulla colonna sbagliata.", campo, trovato.Uid, UidRichiedente);
      }
    }

    /// <inheritdoc />
    public async Task<GLPIGenericResponseModel> CreateTicketAsync(TicketCreateRequest request, CancellationToken cancellationToken = default)
    {
      // GlpiHttpClient throws on an API rejection; normalize it to the
      // id = -1 sentinel (with the GLPI body in Message) the caller expects.
      try
      {
        // Only GlpiApiException is converted into the sentinel. Cancellation and other failures
        // still propagate.
        return await Client.PostAsync<TicketCreateRequest, GLPIGenericResponseModel>(
            "Ticket",
            request,
            cancellationToken).ConfigureAwait(false);
      }
      catch (GlpiApiException ex)
      {
        Logger.LogError(ex, "Creazione ticket rifiutata da GLPI.");
        // Id -1 marks a rejection, and Message carries GLPI's raw error body.
        return new GLPIGenericResponseModel
        {
          Id = -1,
          Message = ex.RawBody
        };
      }
    }

    /// <inheritdoc />
    public Task<SearchResponseModel<TicketSearchResponseDetailModel>?> SearchTicketsAsync(string userMail, CancellationToken cancellationToken = default)
    {
      // A "contains" match on the email can also return tickets of other addresses that include
      // this text.
      var payload = new SearchRequestPayload(
          [new CriteriaModel(FieldRequesterEmail.ToString(), "contains", userMail)],
          FieldCreationDate,
          "DESC",
          TicketDisplayFields);

      return Client.PostAsync<SearchRequestPayload, SearchResponseModel<TicketSearchResponseDetailModel>>(
          "search/Ticket/",
          payload,
          cancellationToken);
    }

    /// <inheritdoc />
    public async Task<TicketSearchResponseDetailModel?> SearchTicketByIdAsync(int ticketId, CancellationToken cancellationToken = default)
    {
      var payload = new SearchRequestPayload(
          [new CriteriaModel(FieldTicketId.ToString(), "contains", ticketId.ToString())],
          FieldCreationDate,
          "DESC",
          TicketDisplayFields);

      var response = await Client.PostAsync<SearchRequestPayload, SearchResponseModel<TicketSearchResponseDetailModel>>(
          "search/Ticket/",
          payload,
          cancellationToken).ConfigureAwait(false);

      // The criterion is a "contains" match (32 also finds 320…329): only the
      // exact id is the answer, not the first of the approximations.
      return response?.Data.FirstOrDefault(x => x.Id == ticketId);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TicketSearchResponseDetailModel>> SearchAllTicketsAsync(
        DateTime? startDate = null,
        DateTime? endDate = null,
        CancellationToken cancellationToken = default)
    {
      // Range over the creation date, compared at day level: the end bound
      // is the start of the following day.
      var criteria = new List<CriteriaModel>();
      if (startDate.HasValue)
      {
        // Only the date part is sent, so the start day is included from midnight.
        criteria.Add(new CriteriaModel(FieldCreationDate.ToString(), SearchType.MoreThan.ToGlpi(), startDate.Value.Date.ToString("yyyy-MM-dd")));
      }
      if (endDate.HasValue)
      {
        // For example, an end date of 2024-03-10 sends LessThan 2024-03-11, so every ticket
        // created on the 10th is included whatever its time.
        criteria.Add(new CriteriaModel(FieldCreationDate.ToString(), SearchType.LessThan.ToGlpi(), endDate.Value.Date.AddDays(1).ToString("yyyy-MM-dd")));
      }

      // Walks the results page by page instead of stopping at the first range.
      var results = new List<TicketSearchResponseDetailModel>();
      // With no bounds the criteria list is empty and every ticket is fetched. The loop exits only
      // on an empty, short or complete page, or on cancellation.
      for (var page = 0; ; page++)
      {
        cancellationToken.ThrowIfCancellationRequested();

        var first = page * BulkPageSize;
        var last = first + BulkPageSize - 1;

        // Sorting by id keeps page boundaries stable between requests, so rows are not skipped or
        // repeated while paging.
        var payload = new SearchRequestPayload(
            criteria,
            sort: ColonnaId,
            order: "ASC",
            forceDisplay: BulkTicketDisplayFields,
            range: $"{first}-{last}");

        var response = await Client.PostAsync<SearchRequestPayload, SearchResponseModel<TicketSearchResponseDetailModel>>(
            "search/Ticket/",
            payload,
            cancellationToken).ConfigureAwait(false);

        if (response is null || response.Data.Count == 0)
        {
          break;
        }

        results.AddRange(response.Data);

        // A short page is the last one: avoids a round trip that can only return empty.
        if (response.Data.Count < BulkPageSize || results.Count >= response.TotalCount)
        {
          break;
        }
      }

      return results;
    }

    /// <inheritdoc />
    public async Task<DateTime?> GetLastUserAssignmentDateAsync(
        int ticketId,
        CancellationToken cancellationToken = default)
    {
      DateTime? last = null;

      for (var page = 0; ; page++)
      {
        cancellationToken.ThrowIfCancellationRequested();

        var first = page * LogPageSize;
        // A null body counts as an empty page, which ends the loop.
        var entries = await Client.GetAsync<List<TicketLogEntry>>(
            $"Ticket/{ticketId}/Log?range={first}-{first + LogPageSize - 1}",
            cancellationToken).ConfigureAwait(false) ?? [];

        foreach (var entry in entries.Where(IsUserAssignment))
        {
          // Entries whose date does not parse are skipped. The maximum is kept rather than the
          // last seen, so log ordering does not matter. If no assignment is found, the result is
          // null.
          if (DateTime.TryParse(entry.DateMod, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
              && (last is null || date > last))
          {
            last = date;
          }
        }

        // A short page is the last one: avoids a round trip that can only return empty.
        if (entries.Count < LogPageSize)
        {
          return last;
        }
      }
    }

    /// <summary>
    /// Whether a log entry records assigning a user to the ticket. Language- and version-independent:
    /// the action (15) and the affected field (5) are fixed numeric constants of GLPI.
    /// </summary>
    private static bool IsUserAssignment(TicketLogEntry entry)
        => entry.SearchOptionId == FieldTechnician
           && entry.LinkedAction == LogActionAddRelation
           && string.Equals(entry.LinkedItemType, "User", StringComparison.Ordinal);

    /// <inheritdoc />
    public async Task<List<TicketFollowUpModel>?> GetTicketFollowUpsAsync(int ticketId, CancellationToken cancellationToken = default)
    {
      var followUps = await Client.GetAsync<List<TicketFollowUpModel>>($"Ticket/{ticketId}/ITILFollowup", cancellationToken).ConfigureAwait(false);

      // Only public replies are returned. A null response stays null instead of becoming an empty
      // list.
      return followUps?.Where(f => f.IsPrivate == 0).ToList();
    }

    /// <inheritdoc />
    public async Task<bool> AnswerFollowUpAsync(
        int userId,
        int ticketId,
        string ticketContent,
        CancellationToken cancellationToken = default)
    {
      var payload = new TicketFollowUpRequestModel
      {
        TicketFollowUpRequestDetailModel = new TicketFollowUpRequestDetailModel
        {
          Itemtype = "Ticket",
          TicketId = ticketId,
          UsersId = userId,
          Content = ticketContent,
          IsPrivate = 0,
          RequesttypesId = 1,
          SourceitemsId = 0,
          SourceofItemsId = 0
        }
      };

      // The response body is ignored, so true means only that no exception was thrown.
      await Client.PostAsync<TicketFollowUpRequestModel, object>("ITILFollowup/", payload, cancellationToken).ConfigureAwait(false);

      // Errors surface as a GlpiApiException.
      return true;
    }

    /// <inheritdoc />
    public async Task AddTicketValidationAsync(int ticketId, IEnumerable<string> ticketValidators, CancellationToken cancellationToken = default)
    {
      // Each validator is handled independently: an API failure for one is logged and the loop
      // moves on to the next. Exceptions other than GlpiApiException still stop the whole loop.
      foreach (var username in ticketValidators)
      {
        try
        {
          var user = await ResolveValidatorAsync(username, cancellationToken).ConfigureAwait(false);
          if (user is null)
          {
            Logger.LogWarning("Validatore '{Username}' non risolvibile: validazione saltata.", username);
            continue;
          }

          var request = new TicketValidationCreateRequest(
              new TicketValidationCreateInputRequest(
                  UserIdValidate: user.Id,
                  TicketId: ticketId,
                  SubmissionDate: DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                  Status: 2,
                  CommentValidation: "In attesa di validazione"));

          var response = await Client.PostAsync<TicketValidationCreateRequest, GLPIGenericResponseModel>(
              $"Ticket/{ticketId}/TicketValidation",
              request,
              cancellationToken).ConfigureAwait(false);

          Logger.LogInformation("Validazione richiesta a {Username} sul ticket {TicketId}: {Message}", username, ticketId, response?.Message);
        }
        catch (GlpiApiException ex)
        {
          Logger.LogError(ex, "Richiesta di validazione fallita per {Username} sul ticket {TicketId}.", username, ticketId);
        }
      }
    }

    /// <summary>
    /// Resolves a login name to an existing GLPI user, creating the account
    /// when it does not exist yet.
    /// </summary>
    private async Task<UserModel?> ResolveValidatorAsync(string username, CancellationToken cancellationToken)
    {
      // If the lookup finds nothing, a new account is created; otherwise the existing one is
      // reused.
      var user = await _userService.GetUserAsync(username, cancellationToken).ConfigureAwait(false);
      if (user is not null)
      {
        return user;
      }

      // The user has never logged in to GLPI: create the account so it can validate.
      var request = new UserCreateRequest(
          new UserCreateInputRequest(
              Name: username,
              Mobile: string.Empty,
              Realname: string.Empty,
              Firstname: string.Empty,
              IsActive: "1",
              UsercategoriesId: 0,
              AuthsId: 0,
              Authtype: 1));

      // After a successful create the user is read again to get the id assigned by GLPI. A failed
      // create yields null, and the caller skips the validator.
      return await _userService.CreateUserAsync(request, username + "@pridalin.example", cancellationToken).ConfigureAwait(false)
          ? await _userService.GetUserAsync(username, cancellationToken).ConfigureAwait(false)
          : null;
    }
  }
}
