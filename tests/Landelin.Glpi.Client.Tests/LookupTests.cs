/*
 * Exercises the catalogue, document, dropdown, group and related lookup services against the
 * shared StubServer. Each test seeds items through PostAsync or PostAllAsync with raw field names,
 * including Plugin Fields columns ending in field, then checks what the services map them to.
 * Assertions compare tuples, so several mapped properties are checked in one step.
 */
using Landelin.Glpi.Client.Models.Dropdowns;
using Landelin.Glpi.Client.Services;

namespace Landelin.Glpi.Client.Tests;

/// <summary>Catalogue (job 5), documents (6), dropdowns (7), ITIL categories (8), entities and lookups (9), groups (10).</summary>
public class LookupTests(StubServer server) : GlpiTest(server)
{
    [Fact]
    public async Task Catalogue_searches_filter_by_type_and_flag_and_take_pictures_from_the_full_list()
    {
        var types = await Get<IGlpiDropdownService>().GetDropdownAsync("ConsumableItemType");
        // The types are created only on an empty table, so on the stub, which numbers a new table
        // from 1, Consumabili, Arredi and Telefonia get ids 1, 2 and 3, the values hard-coded in
        // consumableitemtypes_id below.
        if (types.Count == 0)
        {
            await PostAllAsync("ConsumableItemType", new { name = "Consumabili" }, new { name = "Arredi" }, new { name = "Telefonia" });
        }
        var sigla = Unique("art");
        var telefono = await PostAsync("ConsumableItem", new { name = "Telefono " + sigla, consumableitemtypes_id = 3, pictures = "telefono.png" });
        var toner = await PostAsync("ConsumableItem", new { name = "Toner " + sigla, consumableitemtypes_id = 1, comment = "nero" });
        var sedia = await PostAsync("ConsumableItem", new { name = "Sedia " + sigla, consumableitemtypes_id = 2, spostabilefield = 1 });
        // Two Consumable rows point at the toner, which is where its ResidualQuantity of 2 comes
        // from.
        await PostAllAsync("Consumable", new { consumableitems_id = toner }, new { consumableitems_id = toner });
        var catalogo = Get<IGlpiCatalogService>();

        var telefoni = (await catalogo.SearchDevicesAsync(sigla, phoneService: true)).Data;
        var dispositivo = Assert.Single(telefoni);
        // The phone service filter keeps only the item of type 3, whose Type is the name of that
        // type.
        Assert.Equal((telefono, "Telefonia", "telefono.png", 3), (dispositivo.Id, dispositivo.Type, dispositivo.Pictures, dispositivo.ItemType));

        // Without the flag the phone is left out, and the chair comes before the toner although
        // the toner was created first, so results follow name order, Sedia before Toner, not id
        // order.
        Assert.Equal([sedia, toner], (await catalogo.SearchDevicesAsync(sigla)).Data.Select(d => d.Id));
        // Only the chair has spostabilefield set.
        Assert.Equal(sedia, Assert.Single((await catalogo.SearchMovableDevicesAsync(sigla)).Data).Id);
        var consumabile = Assert.Single((await catalogo.SearchConsumablesAsync(sigla)).Data);
        // The description comes from the comment field, and Pictures stays null because the toner
        // was created without one.
        Assert.Equal((toner, "nero", 2, null), (consumabile.Id, consumabile.Description, consumabile.ResidualQuantity, consumabile.Pictures));
    }

    [Fact]
    public async Task Document_is_read_by_id()
    {
        var id = await PostAsync("Document", new { name = "Manuale", filepath = "PDF/ab/manuale.pdf" });
        var documento = await Get<IGlpiDocumentService>().GetDocumentAsync(id);
        Assert.Equal((id, "PDF/ab/manuale.pdf"), (documento.Id, documento.FilePath));
    }

    [Fact]
    public async Task Dropdowns_are_listed_paged_found_by_name_and_created()
    {
        var dropdown = Get<IGlpiDropdownService>();
        var luogo = Unique("Sede ");
        await PostAsync("Location", new { name = luogo, completename = "Italia > " + luogo });
        Assert.Contains(await dropdown.GetLocationsAsync(), l => l.CompleteName == "Italia > " + luogo);

        var tipo = Unique("PluginFieldsVoce");
        // 250 entries are more than the 50 that one default page of the stub holds (range 0-49),
        // so the count shows the service reads every page.
        await PostAllAsync(tipo, [.. Enumerable.Range(0, 250).Select(i => new { name = "Voce " + i })]);
        Assert.Equal(250, (await dropdown.GetDropdownAsync(tipo)).Count);

        var nome = Unique("In uso ");
        var creata = await dropdown.CreateDropdownAsync("State", new VoceAnagraficaInput { Name = nome });
        await dropdown.CreateDropdownAsync("State", new VoceAnagraficaInput { Name = nome + " bis" });
        // Padding and upper case still find the item, and the bis entry, whose name only starts
        // with the same text, is not taken.
        var trovata = await dropdown.FindDropdownByNameAsync("State", "  " + nome.ToUpperInvariant() + " ");
        Assert.Equal((creata.Id, nome), (trovata!.Id, trovata.Name));
        // A name missing its last character finds nothing, so there is no partial matching.
        Assert.Null(await dropdown.FindDropdownByNameAsync("State", nome[..^1]));
        // A blank name is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => dropdown.CreateDropdownAsync("State", new VoceAnagraficaInput { Name = " " }));
    }

    [Fact]
    public async Task ITIL_categories_carry_their_flags_and_the_home_ones_their_texts()
    {
        var obbligo = await PostAsync("ITILCategory", new { name = Unique("Cat"), codicefiscaleobbligatoriofield = 1, visibileinhomefield = 1, templatefield = "modulo", iconafield = "pc" });
        var tecnica = await PostAsync("ITILCategory", new { name = Unique("Cat"), approvazionetecnicafield = 1, visibileinhomefield = 0 });
        var responsabile = await PostAsync("ITILCategory", new { name = Unique("Cat"), validazioneresponsabilefield = 1 });
        var dropdown = Get<IGlpiDropdownService>();

        var categorie = (await dropdown.GetITILCategoriesAsync()).ToDictionary(c => c.Id);
        Assert.Equal((true, false, false), Flags(categorie[obbligo]));
        Assert.Equal((false, true, false), Flags(categorie[tecnica]));
        Assert.Equal((false, false, true), Flags(categorie[responsabile]));

        var home = await dropdown.GetHomeITILCategoriesAsync();
        var categoria = Assert.Single(home, c => c.Id == obbligo);
        // HomeVisibility, Template and Icon come from visibileinhomefield, templatefield and
        // iconafield; the category with visibileinhomefield 0 is not in the home list.
        Assert.Equal((1, "modulo", "pc"), (categoria.HomeVisibility, categoria.Template, categoria.Icon));
        Assert.DoesNotContain(home, c => c.Id == tecnica);

        static (bool, bool, bool) Flags(ITILCategoryModel c) => (c.MandatoryCf, c.NeedTechnicalApprovance, c.RequireManagerValidation);
    }

    [Fact]
    public async Task Entities_and_lookups_are_read_and_searched()
    {
        var dropdown = Get<IGlpiDropdownService>();
        var ente = Unique("Ente ");
        var id = await PostAsync("Entity", new { name = ente, completename = "Radice > " + ente });
        Assert.Contains(await dropdown.GetEntitiesAsync(), e => e.Id == id && e.Name == ente);
        // Dropping the first two characters of the name still finds the entity, so the search
        // matches part of the name.
        var trovato = Assert.Single((await dropdown.SearchEntitiesAsync(ente[2..])).Data);
        Assert.Equal((id, ente), (trovato.Id, trovato.Name));

        var macro = await PostAsync("PluginFieldsMacrocategoriafieldDropdown", new { name = "Hardware" });
        Assert.Contains(await dropdown.GetDropdownMacroCategoriesAsync(), m => m.Id == macro);
        var area = await PostAsync("PluginFieldsAreacriticafieldDropdown", new { name = "Sala server" });
        Assert.Contains(await dropdown.GetDropdownCriticalAreasAsync(), a => a.Id == area);

        var marca = await PostAsync("PluginFieldsMarcafieldDropdown", new { name = "HP", completename = "Marche > HP" });
        var nome = Unique("LaserJet ");
        var modello = await PostAsync("PrinterModel", new { name = nome, product_number = "P-1", plugin_fields_marcafielddropdowns_id = marca });
        var stampante = Assert.Single((await dropdown.SearchPrinterModelAsync(nome)).Data);
        // Vendor is the completename of the brand dropdown linked through
        // plugin_fields_marcafielddropdowns_id, not its name.
        Assert.Equal((modello, nome, "P-1", "Marche > HP"), (stampante.PrinterId, stampante.Model, stampante.ProductNumber, stampante.Vendor));
    }

    [Fact]
    public async Task Groups_of_a_user_are_read_once_each_and_all_groups_paged()
    {
        var utente = await PostAsync("User", new { name = Unique("utente") });
        var primo = await PostAsync("Group", new { name = Unique("Gruppo") });
        var secondo = await PostAsync("Group", new { name = Unique("Gruppo") });
        // The user is linked to the first group twice and to a group id that has no item.
        await PostAllAsync("Group_User",
            new { users_id = utente, groups_id = primo }, new { users_id = utente, groups_id = primo }, new { users_id = utente, groups_id = 999999 });
        var gruppi = Get<IGlpiGroupService>();

        // The repeated link gives one group, and the link to the absent group is dropped.
        Assert.Equal([primo], (await gruppi.GetUserGroupsAsync(utente)).Select(g => g.Id));
        // User id 0 gives an empty list.
        Assert.Empty(await gruppi.GetUserGroupsAsync(0));
        // The second group, which has no members, still appears in the full list.
        Assert.Contains(await gruppi.GetGroupsAsync(), g => g.Id == secondo);
    }
}
