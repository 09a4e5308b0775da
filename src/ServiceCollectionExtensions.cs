/*
 * Registers the GLPI client in a service container. Both public overloads set up validated
 * GlpiOptions and then call one shared core routine. That routine adds a single session provider,
 * two named HTTP pipelines configured from the same options, and the transient domain services.
 * Only the Api pipeline carries the session handler and the resilience layer. The Session pipeline
 * stays bare and is used for opening and closing sessions.
 */
using System;
using Landelin.Glpi.Client.Http;
using Landelin.Glpi.Client.Search;
using Landelin.Glpi.Client.Services;
using Landelin.Glpi.Client.Session;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.Extensions.Options;

namespace Landelin.Glpi.Client;

/// <summary>Punto di ingresso DI della libreria GLPI.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>Registra il client GLPI leggendo la configurazione dalla sezione "Glpi".</summary>
    public static IServiceCollection AddGlpiClient(this IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        // Validation runs when the host starts, so invalid configuration stops startup instead of
        // failing on the first request.
        services.AddOptions<GlpiOptions>()
            .Bind(configuration.GetSection("Glpi"))
            .ValidateDataAnnotations()
            .ValidateOnStart();

        return services.AddGlpiClientCore();
    }

    /// <summary>Registra il client GLPI con configurazione imperativa.</summary>
    public static IServiceCollection AddGlpiClient(this IServiceCollection services, Action<GlpiOptions> configure)
    {
        services.AddOptions<GlpiOptions>().Configure(configure).ValidateDataAnnotations().ValidateOnStart();
        return services.AddGlpiClientCore();
    }

    private static IServiceCollection AddGlpiClientCore(this IServiceCollection services)
    {
        // This is a singleton, so every request in the container shares one cached session token
        // and one lock.
        services.AddSingleton<IGlpiSessionProvider, GlpiSessionProvider>();
        // Delegating handlers used by the HTTP client factory must be registered as transient,
        // because the factory builds a new instance for each handler pipeline.
        services.AddTransient<GlpiSessionHandler>();
        services.AddSingleton<IGlpiSearchOptionCatalog, GlpiSearchOptionCatalog>();

        // Pipeline senza auto-login: usata SOLO da GlpiSessionProvider per InitSession
        // (niente loop: il suo handler non chiede token e riceve 401 grezzi).
        services.AddHttpClient(GlpiClientNames.Session, ConfigureBaseClient);

        // Handlers added first sit outermost, so the retries, timeouts and circuit breaking of the
        // resilience handler run inside the session handler.
        services.AddHttpClient<GlpiHttpClient>(GlpiClientNames.Api, ConfigureBaseClient)
            .AddHttpMessageHandler<GlpiSessionHandler>()
            .AddStandardResilienceHandler(); // retry/timeout/circuit-breaker (Polly via Microsoft.Extensions.Http.Resilience)

        services.AddTransient<IGlpiDropdownService, GlpiDropdownService>();
        services.AddTransient<IGlpiCatalogService, GlpiCatalogService>();
        services.AddTransient<IGlpiUserService, GlpiUserService>();
        services.AddTransient<IGlpiGroupService, GlpiGroupService>();
        services.AddTransient<IGlpiTicketService, GlpiTicketService>();
        services.AddTransient<IGlpiDocumentService, GlpiDocumentService>();
        services.AddTransient<IGlpiKnowbaseService, GlpiKnowbaseService>();
        services.AddTransient<IGlpiPluginFieldsService, GlpiPluginFieldsService>();
        services.AddTransient<IGlpiInventoryService, GlpiInventoryService>();
        services.AddTransient<IGlpiSimcardService, GlpiSimcardService>();
        return services;
    }

    /// <summary>
    /// This runs each time a named client is created. new Uri throws if ApiUri is not an absolute
    /// URI, and relative request paths such as initSession are resolved against this base.
    /// </summary>
    private static void ConfigureBaseClient(IServiceProvider serviceProvider, System.Net.Http.HttpClient client)
    {
        var options = serviceProvider.GetRequiredService<IOptions<GlpiOptions>>().Value;
        client.BaseAddress = new Uri(options.ApiUri);
        client.Timeout = options.Timeout;
    }
}
