/*
 * Exercises the inventory, knowledge base and Plugin Fields services against the StubServer that
 * the class shares. Each test seeds raw items through PostAsync, then reads or changes them only
 * through the service under test. Codes and names that searches filter on come from Unique.
 */
using Landelin.Glpi.Client.Models.Inventory;
using Landelin.Glpi.Client.Services;

namespace Landelin.Glpi.Client.Tests;

/// <summary>Assets (job 11), asset search (12), items of a ticket (13), knowledge base (14), Plugin Fields (15).</summary>
public class InventoryTests(StubServer server) : GlpiTest(server)
{
    private IGlpiInventoryService Inventory => Get<IGlpiInventoryService>();

    [Fact]
    public async Task Assets_are_created_read_and_updated()
    {
        var seriale = Unique("SN");
        var creato = await Inventory.CreateAssetAsync(GlpiItemType.Computer, new AssetInput { Name = "PC-01", Serial = seriale, OtherSerial = "INV-1" });
        var lotto = await Inventory.CreateAssetsAsync(GlpiItemType.Monitor, [new AssetInput { Name = "M-1" }, new AssetInput { Name = "M-2" }]);
        // Both batch items get a positive id and the two ids differ, so each input was created
        // once.
        Assert.Equal(2, lotto.Select(r => r.Id).Where(id => id > 0).Distinct().Count());
        // An empty batch gives an empty result rather than an error.
        Assert.Empty(await Inventory.CreateAssetsAsync(GlpiItemType.Monitor, []));

        Assert.True(await Inventory.UpdateAssetAsync(GlpiItemType.Computer, new AssetInput { Id = creato.Id, Name = "PC-02" }));
        Assert.True(await Inventory.UpdateStateAsync(GlpiItemType.Computer, creato.Id, 4));
        var letto = await Inventory.GetAssetAsync(GlpiItemType.Computer, creato.Id);
        // The state set by UpdateStateAsync and the serials sent only at creation all survive, so
        // neither update wipes fields it did not send.
        Assert.Equal(("PC-02", seriale, "INV-1", 4), (letto.Name, letto.Serial, letto.OtherSerial, letto.StateId));

        // An unknown id makes UpdateStateAsync return false instead of throwing, while an update
        // with no Id is rejected with ArgumentException.
        Assert.False(await Inventory.UpdateStateAsync(GlpiItemType.Computer, 999999, 4));
        await Assert.ThrowsAsync<ArgumentException>(() => Inventory.UpdateAssetAsync(GlpiItemType.Computer, new AssetInput { Name = "x" }));
    }

    [Fact]
    public async Task Assets_are_found_by_serial_inventory_number_and_across_types()
    {
        var codice = Unique("C");
        var stato = await PostAsync("State", new { name = Unique("Stato"), completename = "In magazzino" });
        var pc = await PostAsync("Computer", new { name = "PC", serial = codice, otherserial = codice, states_id = stato });
        var monitor = await PostAsync("Monitor", new { name = "Monitor", otherserial = codice, states_id = stato });
        // This computer's serial only starts with the code, so the single match below shows that
        // search by serial does not treat the code as a substring.
        await PostAsync("Computer", new { name = "Altro", serial = codice + "X" });

        var perSeriale = Assert.Single(await Inventory.SearchBySerialAsync(GlpiItemType.Computer, codice));
        Assert.Equal(new AssetSearchResult("Computer", pc, "PC", codice, codice), perSeriale);
        // Spaces around the code are ignored, and a blank code gives no results.
        Assert.Equal(monitor, Assert.Single(await Inventory.SearchByOtherSerialAsync(GlpiItemType.Monitor, " " + codice + " ")).Id);
        Assert.Empty(await Inventory.SearchBySerialAsync(GlpiItemType.Computer, " "));

        var ovunque = await Inventory.SearchAcrossTypesAsync(GlpiItemType.Assets, codice);
        // The computer matches on both serial and inventory number yet appears once, before the
        // monitor.
        Assert.Equal([("Computer", pc), ("Monitor", monitor)], ovunque.Select(r => (r.ItemType, r.Id)));

        // Only the computer points at this state, so the count is 1; an unknown uid gives 0 rather
        // than an error.
        Assert.Equal(1, await Inventory.ContaPerAnagraficaAsync(GlpiItemType.Computer, "Computer.State.completename", stato));
        Assert.Equal(0, await Inventory.ContaPerAnagraficaAsync(GlpiItemType.Computer, "Computer.Inesistente.name", stato));
    }

    [Fact]
    public async Task A_type_without_serial_options_is_skipped_across_types()
    {
        var codice = Unique("C");
        var pc = await PostAsync("Computer", new { name = "PC", serial = codice });

        // ConsumableItem offers no serial search option, and it is skipped without failing the
        // search over the other types.
        var ovunque = await Inventory.SearchAcrossTypesAsync(["ConsumableItem", GlpiItemType.Computer], codice);
        Assert.Equal([("Computer", pc)], ovunque.Select(r => (r.ItemType, r.Id)));
    }

    [Fact]
    public async Task Items_are_linked_to_a_ticket_and_listed()
    {
        var ticket = await PostAsync("Ticket", new { name = "Guasto", content = "Non si accende" });
        var pc = await PostAsync("Computer", new { name = "PC" });
        var legame = await Inventory.LinkToTicketAsync(GlpiItemType.Computer, pc, ticket);

        var elemento = Assert.Single(await Inventory.GetTicketItemsAsync(ticket));
        Assert.Equal(new ItemTicketModel(legame.Id, "Computer", pc, ticket), elemento);
    }

    [Fact]
    public async Task Knowbase_item_is_read_or_null()
    {
        var id = await PostAsync("KnowbaseItem", new { name = "Stampante", answer = "Riavviare lo spooler." });
        var kb = Get<IGlpiKnowbaseService>();
        Assert.Equal("Riavviare lo spooler.", (await kb.GetKnowbaseItemAsync(id)).Answer);
        Assert.Null(await kb.GetKnowbaseItemAsync(999999));
    }

    [Fact]
    public async Task Plugin_fields_are_written_on_the_item_and_its_container_then_read_back()
    {
        var fields = Get<IGlpiPluginFieldsService>();
        var pc = await PostAsync("Computer", new { name = "PC" });
        Assert.Equal(["Computer.PluginFieldsComputerextra.colorefield"], (await fields.GetContainerFieldsAsync("Computer")).Select(o => o.Uid));

        Assert.True(await fields.SetFieldsAsync("Computer", pc, new Dictionary<string, object> { ["colorefield"] = "rosso", ["name"] = "PC-rosso" }));
        Assert.True(await fields.SetFieldsAsync("Computer", pc, new Dictionary<string, object> { ["colorefield"] = "blu" }));
        // The second write updated the existing container row rather than adding another.
        Assert.Single(await GetAsync<object>($"Computer/{pc}/PluginFieldsComputerextra"));

        var letti = await fields.GetFieldsAsync("Computer", pc, ["colorefield", "NAME", "inesistente"]);
        // Field names match regardless of case, since NAME returns the name, and an unknown field
        // reads as null.
        Assert.Equal(new[] { "blu", "PC-rosso", null }, new[] { letti["colorefield"], letti["NAME"], letti["inesistente"] });
        // For a missing item every field reads as null, and a write returns false.
        Assert.Null((await fields.GetFieldsAsync("Computer", 999999, ["colorefield"]))["colorefield"]);
        Assert.False(await fields.SetFieldsAsync("Computer", 999999, new Dictionary<string, object> { ["name"] = "x" }));

        // Unknown names are reported once, keeping the first spelling, since INESISTENTE counts as
        // a repeat.
        Assert.Equal(["inesistente"], await fields.FindMissingFieldsAsync("Computer", ["colorefield", "inesistente", "INESISTENTE"]));
    }
}
