/*
 * Runs the client against the StubServer fixture through the GlpiTest base, covering registration
 * from configuration, session lifetime, automatic renewal after a 401, typed errors and the
 * search-option catalog. Most tests resolve services with Get. A few build their own provider
 * through Server.Services with a wrong user token, or send plain HttpClient requests that reach
 * the server without the client's session handling.
 */
using System.Net;
using Landelin.Glpi.Client.Search;
using Landelin.Glpi.Client.Services;
using Landelin.Glpi.Client.Session;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Landelin.Glpi.Client.Tests;

/// <summary>Registration (job 1), session (job 2), API errors (job 3), search options (job 4).</summary>
public class SessionTests(StubServer server) : GlpiTest(server)
{
    /// <summary>
    /// Builds a provider from an in-memory "Glpi" section alone, so the test checks how
    /// AddGlpiClient binds configuration rather than the fixture's settings.
    /// </summary>
    private ServiceProvider FromConfiguration(Dictionary<string, string?> settings) =>
        new ServiceCollection().AddGlpiClient(new ConfigurationBuilder().AddInMemoryCollection(settings).Build()).BuildServiceProvider();

    [Fact]
    public async Task AddGlpiClient_reads_the_Glpi_section_and_validates_it()
    {
        using var provider = FromConfiguration(new()
        {
            ["Glpi:ApiUri"] = Server.ApiUri, ["Glpi:AppToken"] = Server.AppToken, ["Glpi:UserToken"] = Server.UserToken,
        });
        Assert.NotNull(await provider.GetRequiredService<IGlpiDropdownService>().GetLocationsAsync());

        using var incomplete = FromConfiguration(new() { ["Glpi:ApiUri"] = Server.ApiUri, ["Glpi:AppToken"] = Server.AppToken });
        // Validation runs when Value is first read, and the message names the missing UserToken.
        var error = Assert.Throws<OptionsValidationException>(() => incomplete.GetRequiredService<IOptions<GlpiOptions>>().Value);
        Assert.Contains("UserToken", error.Message);
    }

    [Fact]
    public async Task Session_is_opened_once_reused_and_ended()
    {
        var sessions = Get<IGlpiSessionProvider>();
        var token = await sessions.GetTokenAsync();
        // A second call returns the cached token without opening a new session.
        Assert.Equal(token, await sessions.GetTokenAsync());

        // Invalidate only drops the cached token, so the next call logs in again and gets a
        // different one.
        sessions.Invalidate();
        var renewed = await sessions.GetTokenAsync();
        Assert.NotEqual(token, renewed);

        // KillAsync also ends the session on the server, shown by the old token getting 401 on a
        // direct request, and the next GetTokenAsync opens a fresh session.
        await sessions.KillAsync();
        Assert.Equal(HttpStatusCode.Unauthorized, await StatusWithTokenAsync(renewed));
        Assert.NotEqual(renewed, await sessions.GetTokenAsync());
    }

    [Fact]
    public async Task A_401_renews_the_session_once_and_retries()
    {
        var sessions = Get<IGlpiSessionProvider>();
        var token = await sessions.GetTokenAsync();
        using var client = new HttpClient();
        // Ending the session outside the provider leaves it holding a dead token.
        using var kill = new HttpRequestMessage(HttpMethod.Get, Server.ApiUri + "killSession");
        kill.Headers.Add("Session-Token", token);
        await client.SendAsync(kill);

        // The dropdown call gets a 401, the client renews the session once and retries, so the
        // call still succeeds and the cached token changes.
        Assert.NotNull(await Get<IGlpiDropdownService>().GetEntitiesAsync());
        Assert.NotEqual(token, await sessions.GetTokenAsync());
    }

    [Fact]
    public async Task Wrong_tokens_and_missing_items_give_typed_errors()
    {
        using var wrong = Server.Services(o => o.UserToken = "sbagliato");
        // The login failure carries the server's error code instead of a generic error.
        var login = await Assert.ThrowsAsync<GlpiApiException>(() => wrong.GetRequiredService<IGlpiSessionProvider>().GetTokenAsync());
        Assert.Equal("ERROR_GLPI_LOGIN_USER_TOKEN", login.ErrorCode);

        var missing = await Assert.ThrowsAsync<GlpiApiException>(() => Get<IGlpiInventoryService>().GetAssetAsync("Computer", 999999));
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        Assert.Equal("ERROR_ITEM_NOT_FOUND", missing.ErrorCode);
        // A 404 counts as a validation error, not a server error.
        Assert.True(missing.IsValidationError);
        Assert.False(missing.IsServerError);
        Assert.Contains("ERROR_ITEM_NOT_FOUND", missing.RawBody);
    }

    [Fact]
    public async Task Catalog_finds_options_by_uid_field_and_name()
    {
        var catalog = Get<IGlpiSearchOptionCatalog>();
        // Lookups match a uid regardless of case, a plain field name such as "serial", or a
        // display name.
        Assert.Equal(34, (await catalog.FindAsync("User", "user.REALNAME"))!.Id);
        Assert.Equal(5, (await catalog.FindAsync("Computer", "serial"))!.Id);
        Assert.Equal(4, (await catalog.FindAsync("Ticket", "Richiedente"))!.Id);
        // GetIdAsync returns the id directly and throws, instead of returning null, when nothing
        // matches.
        Assert.Equal(76710, await catalog.GetIdAsync("Computer", "colorefield"));
        Assert.Null(await catalog.FindAsync("Computer", "inesistente"));
        await Assert.ThrowsAsync<GlpiSearchOptionNotFoundException>(() => catalog.GetIdAsync("Computer", "inesistente"));
    }

    [Fact]
    public async Task Catalog_caches_loads_but_not_failures()
    {
        using var provider = Server.Services(o => o.UserToken = "sbagliato");
        var catalog = provider.GetRequiredService<IGlpiSearchOptionCatalog>();
        await Assert.ThrowsAsync<GlpiApiException>(() => catalog.GetAllAsync("Ticket"));

        // The options object is changed in place. The next load succeeds because the failed load
        // was not cached and the login is tried again with the corrected token.
        provider.GetRequiredService<IOptions<GlpiOptions>>().Value.UserToken = Server.UserToken;
        var loaded = await catalog.GetAllAsync("Ticket");
        Assert.Contains(loaded, o => o.Uid == "Ticket.Ticket_User.User.name");
        // The item type ignores case: "ticket" returns the very same list instance.
        Assert.Same(loaded, await catalog.GetAllAsync("ticket"));

        // Invalidate for one type forces a fresh load, which gives a new list.
        catalog.Invalidate("Ticket");
        Assert.NotSame(loaded, await catalog.GetAllAsync("Ticket"));
    }

    /// <summary>
    /// Sends only the app and session tokens with no retry, so the status shows how the server
    /// treats that token.
    /// </summary>
    private async Task<HttpStatusCode> StatusWithTokenAsync(string token)
    {
        using var client = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, Server.ApiUri + "Location");
        request.Headers.Add("App-Token", Server.AppToken);
        request.Headers.Add("Session-Token", token);
        return (await client.SendAsync(request)).StatusCode;
    }
}
