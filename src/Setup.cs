using Bot.Library.Abstractions;
using Bot.Library.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Telegram.Bot;

namespace Bot.Library;

public static class Setup
{
    /// <summary>
    /// Registers the bot engine into the DI container.
    /// Services are scoped — create a new scope per webhook request.
    /// </summary>
    public static IServiceCollection AddBotEngine(
        this IServiceCollection services,
        ITelegramBotClient client,
        Action<BotOptions> configure,
        Action<DialogRegistrationBuilder> dialogs)
    {
        var options = new BotOptions();
        // The host callback runs once, here, on a fresh options object before anything is
        // registered.
        configure(options);

        /* One database holds several bots, so the identifier every row is filed under must come from
           the host — there is no safe default for it. Fails here rather than at the first query. */
        if (string.IsNullOrWhiteSpace(options.BotId))
            throw new ArgumentException("BotOptions.BotId must be set", nameof(configure));

        var registration = new DialogRegistrationBuilder();
        dialogs(registration);

        // The same options instance is shared by every scope, which is why settings changes
        // written into it are seen app-wide.
        services.AddSingleton(options);
        services.AddSingleton(client);
        services.AddSingleton(new DialogRegistry(registration.Dialogs));
        // One lock provider for the whole app, so every scope serialises on the same per-chat
        // locks.
        services.AddSingleton<ChatLockProvider>();

        /* The engine's own user-facing strings are an independent service rather than part of
           BotOptions; a host that registered its own provider beforehand keeps it. */
        services.TryAddSingleton<IBotTextProvider, DefaultBotTextProvider>();

        /* Scoped services — the singletons above stay stable for the app's lifetime
           while the HTTP-layer clients always get a fresh instance per scope. */
        services.AddScoped<IBotMessenger, TelegramBot.TelegramBotMessenger>();

        /* File conveyance, with the same scoped lifetime as TelegramBotMessenger. */
        services.AddScoped<IBotFiles, TelegramBot.TelegramBotFiles>();

        services.AddScoped<IDialogFactory, Infrastructure.DialogFactory>();

        services.AddScoped<BotDependencies>();
        services.AddScoped<IBotAdministration, BotAdministration>();

        /* Each registered dialog type resolves once per scope. */
        foreach (var dialogType in registration.Dialogs.Values)
            services.AddScoped(dialogType);

        return services;
    }
}
