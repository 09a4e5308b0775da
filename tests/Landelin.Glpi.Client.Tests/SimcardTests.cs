/*
 * Drives the SIM card service against the stub server: attaching SIM cards to a phone, reading and
 * updating them along with their secrets, searching by ICCID and by line, managing phone lines,
 * and the catalogue of SIM models. Items the tests need are created with PostAsync, and Unique
 * gives fresh serials and names so runs do not collide.
 */
using Landelin.Glpi.Client.Models.Inventory;
using Landelin.Glpi.Client.Services;

namespace Landelin.Glpi.Client.Tests;

/// <summary>SIM cards (job 16), phone lines (17), SIM catalogue (18).</summary>
public class SimcardTests(StubServer server) : GlpiTest(server)
{
    private IGlpiSimcardService Sim => Get<IGlpiSimcardService>();

    [Fact]
    public async Task Sim_cards_are_attached_read_updated_and_searched()
    {
        var telefono = await PostAsync("Phone", new { name = "Cellulare" });
        var linea = await PostAsync("Line", new { name = "Linea SIM" });
        var iccid = Unique("8939");
        var sim = await Sim.AttachAsync(new SimcardInput { ItemType = "Phone", ItemId = telefono, Serial = iccid, LineId = linea, Pin = "1234" });
        // A second link marked is_deleted is posted directly, and the count of 2 shows that
        // GetForItemAsync returns it as well.
        await PostAsync("Item_DeviceSimcard", new { itemtype = "Phone", items_id = telefono, lines_id = linea, is_deleted = 1 });

        Assert.Equal(2, (await Sim.GetForItemAsync("Phone", telefono)).Count);
        var letta = await Sim.GetAsync(sim.Id);
        Assert.Equal((iccid, linea), (letta.Serial, letta.LineId));
        // An update carrying only Puk keeps the Pin set at attach time, as GetSecretsAsync shows
        // afterwards.
        Assert.True(await Sim.UpdateAsync(new SimcardInput { Id = sim.Id, Puk = "99999999" }));
        var segreti = await Sim.GetSecretsAsync(sim.Id);
        Assert.Equal(new SimcardSecrets(sim.Id, "1234", null, "99999999", null), segreti);
        // Unknown ids give null secrets and a false update rather than exceptions.
        Assert.Null(await Sim.GetSecretsAsync(999999));
        Assert.False(await Sim.UpdateAsync(new SimcardInput { Id = 999999, Pin = "0000" }));

        // The leading space shows that ICCID search trims its input.
        var trovata = Assert.Single(await Sim.SearchByIccidAsync(" " + iccid));
        Assert.Equal((sim.Id, iccid), (trovata.Id, trovata.Serial));
        Assert.Equal([sim.Id], (await Sim.SearchByLineAsync(linea)).Select(s => s.Id));
        // Attaching without ItemType and ItemId is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => Sim.AttachAsync(new SimcardInput { Serial = iccid }));
    }

    [Fact]
    public async Task Lines_are_created_listed_by_user_found_by_number_and_updated()
    {
        var utente = await PostAsync("User", new { name = Unique("titolare") });
        var tipo = await PostAsync("LineType", new { name = "Dati" });
        // A random six-digit suffix keeps the number unique across runs.
        var numero = "075 " + Random.Shared.Next(100000, 999999);
        var creata = await Sim.CreateLineAsync(new LineInput { Name = "Linea ufficio", CallerNumber = numero, UserId = utente, LineTypeId = tipo });

        Assert.Contains(await Sim.GetLinesAsync(), l => l.Id == creata.Id);
        // Lines by user come back as id, caller number and the line type's name.
        Assert.Equal([new LineLookupResult(creata.Id, numero, "Dati")], await Sim.GetLinesByUserAsync(utente));
        // Lookup by number ignores separators: the space swapped for a slash still matches.
        Assert.Equal(creata.Id, (await Sim.FindLineByNumberAsync(numero.Replace(" ", "/")))!.Id);
        Assert.Null(await Sim.FindLineByNumberAsync("nessuno"));

        // An update carrying only Name leaves the number and the user unchanged.
        Assert.True(await Sim.UpdateLineAsync(new LineInput { Id = creata.Id, Name = "Linea dati" }));
        var linea = (await Sim.GetLinesAsync()).Single(l => l.Id == creata.Id);
        Assert.Equal(("Linea dati", numero, utente), (linea.Name, linea.CallerNumber, linea.UserId));
    }

    [Fact]
    public async Task Catalogue_sim_models_are_created_listed_and_found_by_designation()
    {
        var designazione = Unique("4FF-");
        var creato = await Sim.CreateCatalogSimcardAsync(new DeviceSimcardInput { Designation = designazione });

        Assert.Contains(await Sim.GetCatalogSimcardsAsync(), s => s.Id == creato.Id);
        // Designation lookup trims and ignores case, and the next line shows that an extra
        // trailing letter finds nothing, so only the whole designation matches.
        Assert.Equal(creato.Id, (await Sim.FindCatalogSimcardByDesignationAsync(" " + designazione.ToLowerInvariant()))!.Id);
        Assert.Null(await Sim.FindCatalogSimcardByDesignationAsync(designazione + "X"));
    }
}
