/*
 * Exercises the user service against the stub server: lookups by login, id, list and partial
 * search, reading plugin extra fields through the search, and creating and editing users together
 * with their email. Each test seeds its own users with PostAsync and Unique, so assertions can
 * pick them out of shared server data.
 */
using Landelin.Glpi.Client.Models.Users;
using Landelin.Glpi.Client.Services;

namespace Landelin.Glpi.Client.Tests;

/// <summary>Users, reading (job 21) and writing (job 22).</summary>
public class UserTests(StubServer server) : GlpiTest(server)
{
    private IGlpiUserService Users => Get<IGlpiUserService>();

    [Fact]
    public async Task Users_are_read_by_name_id_list_and_search()
    {
        var login = Unique("mrossi");
        var cognome = Unique("Rossi");
        var id = await PostAsync("User", new { name = login, realname = cognome, firstname = "Mario" });
        // A second user whose login is the first one plus "2" makes sure that exact-login lookups
        // do not pick a near match.
        await PostAsync("User", new { name = login + "2" });
        var mail = Unique("mario") + "@example.org";
        await PostAsync("UserEmail", new { users_id = id, email = mail, is_default = 1 });

        Assert.Equal(id, (await Users.GetUserAsync(login))!.Id);
        Assert.Equal(cognome, (await Users.GetUserByIdAsync(id))!.Realname);
        // Id 0 gives null rather than an error.
        Assert.Null(await Users.GetUserByIdAsync(0));
        Assert.Contains(await Users.GetUsersAsync(), u => u.Id == id);
        Assert.Contains(await Users.GetUserEmailsAsync(), e => e.UserId == id && e.Email == mail);

        // Part of the surname is enough to match, and the email stays null in a plain search.
        Assert.Equal([new UserLookupResult(id, login, cognome, "Mario", null)], await Users.SearchUsersAsync(cognome[2..]));
        // The email prefix only matches when ancheEmail is set; the next line shows that by
        // default emails are not searched.
        Assert.Equal(mail, Assert.Single(await Users.SearchUsersAsync(mail[..10], ancheEmail: true)).Email);
        Assert.Empty(await Users.SearchUsersAsync(mail[..10]));
        Assert.Equal(login, Assert.Single((await Users.SearchUserAsync(id))!.Data).Name);
        Assert.Equal(id, Assert.Single((await Users.SearchUserByUsernameAsync(login))!.Data).Id);
    }

    [Fact]
    public async Task Extra_fields_written_on_a_user_are_read_back_by_the_search()
    {
        var id = await PostAsync("User", new { name = Unique("utente") });
        // Extra fields are keyed by field name and accept mixed value types, here a string and an
        // int.
        var valori = new Dictionary<string, object> { ["pianofield"] = "3", ["contattoufficiorubricafield"] = 1 };
        Assert.True(await Get<IGlpiPluginFieldsService>().SetFieldsAsync("User", id, valori));

        var riga = Assert.Single(await Users.SearchUsersWithFieldsAsync(), u => u.Id == id);
        // The written values are read back as typed properties, and the field left unset, Settore,
        // is null.
        Assert.Equal(("3", 1, null), (riga.Piano, riga.ContattoUfficioRubrica, riga.Settore));
    }

    [Fact]
    public async Task Users_are_created_with_their_mail_and_edited()
    {
        var login = Unique("abianchi");
        // The mobile number passed here is checked again after the edit below.
        var input = new UserCreateInputRequest(login, "3331234567", "Bianchi", "Anna", "1", 0, 0, 1);
        // The email address is created along with the user.
        Assert.True(await Users.CreateUserAsync(new UserCreateRequest(input), login + "@example.org"));
        var utente = (await Users.GetUserAsync(login))!;
        Assert.Contains(await Users.GetUserEmailsAsync(), e => e.UserId == utente.Id && e.Email == login + "@example.org");

        // An edit carrying only Firstname leaves the surname and the mobile unchanged.
        Assert.True(await Users.EditUserAsync(new UserEditRoot { Input = new UserEditInput { Id = utente.Id, Firstname = "Annalisa" } }));
        var modificato = (await Users.GetUserByIdAsync(utente.Id))!;
        Assert.Equal(("Annalisa", "Bianchi", "3331234567"), (modificato.Firstname, modificato.Realname, modificato.Mobile.ToString()));
        // An unknown id makes the edit return false rather than throw.
        Assert.False(await Users.EditUserAsync(new UserEditRoot { Input = new UserEditInput { Id = 999999, Firstname = "x" } }));
    }
}
