// Esempio: registra il client dalla sezione "Glpi" di appsettings.json, apre un ticket,
// lo ritrova con la ricerca e chiude la sessione.
using Landelin.Glpi.Client;
using Landelin.Glpi.Client.Models.Tickets;
using Landelin.Glpi.Client.Services;
using Landelin.Glpi.Client.Session;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// appsettings.json is read from the folder of the binaries, not the working directory, so the file
// must sit beside the build output.
var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
// The provider is disposed when the program ends, after the session has been closed at the bottom.
using var services = new ServiceCollection().AddGlpiClient(configuration).BuildServiceProvider();
var tickets = services.GetRequiredService<IGlpiTicketService>();

var creato = await tickets.CreateTicketAsync(new TicketCreateRequest
{
    Input = new TicketInput { Name = "Stampante del secondo piano", Content = "La stampante non risponde.", EntityId = "0" },
});
Console.WriteLine($"Ticket creato: id {creato.Id}");

var ticket = await tickets.SearchTicketByIdAsync(creato.Id);
// The search result may be null, hence the null-conditional reads, which print empty text if the
// ticket is not found.
Console.WriteLine($"Ticket {ticket?.Id}: '{ticket?.Title}', stato {ticket?.Status}, ultima modifica {ticket?.LastEditDate}");

await tickets.AnswerFollowUpAsync(0, creato.Id, "Presa in carico.");
Console.WriteLine($"Risposte pubbliche: {(await tickets.GetTicketFollowUpsAsync(creato.Id))?.Count}");

// The session is closed last, once every call that needs it has been made.
await services.GetRequiredService<IGlpiSessionProvider>().KillAsync();
Console.WriteLine("Sessione chiusa.");
