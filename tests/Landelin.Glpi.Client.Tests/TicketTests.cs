/*
 * Covers the ticket service against the stub server: creating tickets and finding them by mail,
 * id, date range and requester; handling a rejected create; reading the last assignment date over
 * a paged log; follow-ups; and validations that create missing users. CreateAsync wraps each
 * TicketInput in the request envelope that the service expects.
 */
using System.Text.Json;
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Common;
using Landelin.Glpi.Client.Models.Tickets;
using Landelin.Glpi.Client.Services;

namespace Landelin.Glpi.Client.Tests;

/// <summary>Tickets (job 19) and their activity (job 20).</summary>
public class TicketTests(StubServer server) : GlpiTest(server)
{
    private IGlpiTicketService Tickets => Get<IGlpiTicketService>();

    private Task<GLPIGenericResponseModel> CreateAsync(TicketInput input) =>
        Tickets.CreateTicketAsync(new TicketCreateRequest { Input = input });

    [Fact]
    public async Task Tickets_are_created_then_found_by_mail_id_dates_and_requester()
    {
        var utente = await PostAsync("User", new { name = Unique("richiedente") });
        var mail = Unique("r") + "@example.org";
        // Ids are passed as strings because those TicketInput fields are strings.
        var creato = await CreateAsync(new TicketInput { Name = "Stampante", Content = "Non stampa", UsersIdRequester = utente.ToString(), Email = mail, EntityId = "0" });

        var perMail = Assert.Single((await Tickets.SearchTicketsAsync(mail))!.Data);
        Assert.Equal((creato.Id, "Stampante", TicketStatus.NEW, "Non stampa", mail), (perMail.Id, perMail.Title, perMail.Status, perMail.Content, perMail.RequesterEmail));
        Assert.Equal(DateTime.Today, DateTime.Parse(perMail.CreationDate).Date);

        // More than 50 ids hold "6" (6, 16, 60, ...): the search still finds ticket 6 itself.
        await PostAllAsync("Ticket", [.. Enumerable.Range(0, 540).Select(i => new { name = "Riempitivo", content = "Riempitivo" })]);
        // The fillers make sure many ids containing the digit 6 exist before the lookup.
        Assert.Equal(6, (await Tickets.SearchTicketByIdAsync(6))!.Id);

        // A one-day window on today includes the ticket, while a window starting tomorrow leaves
        // it out.
        Assert.Contains(await Tickets.SearchAllTicketsAsync(DateTime.Today, DateTime.Today), t => t.Id == creato.Id);
        Assert.DoesNotContain(await Tickets.SearchAllTicketsAsync(DateTime.Today.AddDays(1)), t => t.Id == creato.Id);

        var richiesta = Assert.Single(await Tickets.SearchTicketsByRequesterAsync(utente));
        // StatusLabel is the raw status as text: "1" for a new ticket.
        Assert.Equal((creato.Id, "Stampante", "1", DateTime.Today), (richiesta.Id, richiesta.Title, richiesta.StatusLabel, richiesta.OpenedAt!.Value.Date));
    }

    [Fact]
    public async Task A_rejected_ticket_gives_id_minus_one_and_the_body()
    {
        // Without Content the server refuses the ticket, and the service returns Id -1 with the
        // error body in Message instead of throwing.
        var rifiutato = await CreateAsync(new TicketInput { Name = "Senza descrizione" });
        Assert.Equal(-1, rifiutato.Id);
        Assert.Contains("ERROR_GLPI_ADD", rifiutato.Message);
    }

    [Fact]
    public async Task Assignment_follow_ups_and_validations_are_recorded()
    {
        var ticket = (await CreateAsync(new TicketInput { Name = "Rete", Content = "Lenta" })).Id;
        // No assignment has been logged yet, so the date is null.
        Assert.Null(await Tickets.GetLastUserAssignmentDateAsync(ticket));
        var tecnico = await PostAsync("User", new { name = Unique("tecnico") });
        // 205 assignments: the log is read over two pages of 200, and the second, short one ends it.
        await Get<GlpiHttpClient>().PutAsync<object, object>("Ticket", new { input = Enumerable.Repeat(new { id = ticket, _users_id_assign = tecnico }, 205) });
        // The token limits the paged read, so a loop that never ended would fail the test after
        // ten seconds.
        var ultima = await Tickets.GetLastUserAssignmentDateAsync(ticket, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        // The last assignment date must fall within a minute of now.
        Assert.InRange(ultima!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

        Assert.True(await Tickets.AnswerFollowUpAsync(tecnico, ticket, "Risolto"));
        // A private follow-up is posted directly, and the next assertion shows that
        // GetTicketFollowUpsAsync returns only the public one.
        await PostAsync("ITILFollowup", new { itemtype = "Ticket", items_id = ticket, content = "Nota interna", is_private = 1 });
        Assert.Equal(["Risolto"], (await Tickets.GetTicketFollowUpsAsync(ticket))!.Select(f => f.content));

        var esistente = Unique("validatore");
        var idEsistente = await PostAsync("User", new { name = esistente });
        var nuovo = Unique("nuovo");
        // One name exists and one does not; the missing user is created, and validations are added
        // in the order the names are given.
        await Tickets.AddTicketValidationAsync(ticket, [esistente, nuovo]);
        var idNuovo = (await Get<IGlpiUserService>().GetUserAsync(nuovo))!.Id;
        var validazioni = await GetAsync<JsonElement>($"Ticket/{ticket}/TicketValidation");
        Assert.Equal([idEsistente, idNuovo], validazioni.Select(v => v.GetProperty("users_id_validate").GetInt32()));
        var mail = Assert.Single(await GetAsync<JsonElement>($"User/{idNuovo}/UserEmail"));
        // The new user also gets an email address built from the login.
        Assert.Equal(nuovo + "@pridalin.example", mail.GetProperty("email").GetString());
    }
}
