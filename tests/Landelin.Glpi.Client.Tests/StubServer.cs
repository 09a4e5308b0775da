using GlpiStub;
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Models.Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Landelin.Glpi.Client.Tests;

/// <summary>The stand-in GLPI server, started in-process on a free loopback port for all the tests.</summary>
public sealed class StubServer : IAsyncLifetime
{
    private WebApplication _app = null!;

    public string ApiUri { get; private set; } = string.Empty;

    public string AppToken => _app.Configuration["AppToken"]!;

    public string UserToken => _app.Configuration["UserToken"]!;

    public async Task InitializeAsync()
    {
        _app = GlpiStubApp.Build(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        ApiUri = _app.Urls.First() + "/apirest.php/";
    }

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    /// <summary>The library as a caller registers it, pointed at the stand-in.</summary>
    public ServiceProvider Services(Action<GlpiOptions>? configure = null) =>
        new ServiceCollection().AddGlpiClient(options =>
        {
            options.ApiUri = ApiUri;
            options.AppToken = AppToken;
            options.UserToken = UserToken;
            configure?.Invoke(options);
        }).BuildServiceProvider();
}

[CollectionDefinition("Glpi")]
public sealed class GlpiCollection : ICollectionFixture<StubServer>;

/// <summary>Base of the tests that run against the stand-in: the services from DI and a way to post test data.</summary>
[Collection("Glpi")]
public abstract class GlpiTest(StubServer server) : IDisposable
{
    protected StubServer Server { get; } = server;

    protected ServiceProvider Provider { get; } = server.Services();

    protected T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>A name no other test uses.</summary>
    protected static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Posts test data straight to the server; the id it was given.</summary>
    protected async Task<int> PostAsync(string itemtype, object input) =>
        (await Get<GlpiHttpClient>().PostAsync<object, GLPIGenericResponseModel>(itemtype, new { input }))!.Id;

    /// <summary>Posts several items in one call; the ids they were given.</summary>
    protected async Task<List<int>> PostAllAsync(string itemtype, params object[] inputs) =>
        [.. (await Get<GlpiHttpClient>().PostAsync<object, List<GLPIGenericResponseModel>>(itemtype, new { input = inputs }))!.Select(r => r.Id)];

    protected async Task<List<T>> GetAsync<T>(string path) => (await Get<GlpiHttpClient>().GetAsync<List<T>>(path))!;

    public void Dispose() => Provider.Dispose();
}
