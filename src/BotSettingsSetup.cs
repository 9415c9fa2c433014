using Bot.Library.Abstractions;
using Bot.Library.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Bot.Library;

public static class BotSettingsSetup
{
    /// <summary>
    /// Reads this app's durable settings, creating the record if it does not exist yet and copying
    /// the effective values back into the singleton <see cref="BotOptions"/>. Awaited once at
    /// startup before requests are served.
    /// </summary>
    public static async Task<BotSettings> LoadBotSettingsAsync(this IServiceProvider services, CancellationToken cancellationToken = default)
    {
        // A temporary scope, since IBotSettingsStore may be registered scoped and cannot be
        // resolved from the root provider.
        using var scope = services.CreateScope();
        var options = scope.ServiceProvider.GetRequiredService<BotOptions>();
        var settingsStore = scope.ServiceProvider.GetRequiredService<IBotSettingsStore>();

        var settings = await settingsStore.GetAsync(options.BotId, cancellationToken);

        if (settings is null)
        {
            /* First start for this app: seed settings from the compiled defaults. */
            settings = new BotSettings
            {
                ID = options.BotId,
                PurgeUsersIdleFor = options.PurgeUsersIdleFor,
                DialogTimeout = options.DialogTimeout,
            };

            // The seeded values came from the options, so nothing needs copying back on this path.
            await settingsStore.SaveAsync(settings, cancellationToken);

            return settings;
        }

        /* Existing app: the stored values win. */
        options.PurgeUsersIdleFor = settings.PurgeUsersIdleFor;
        options.DialogTimeout = settings.DialogTimeout;

        return settings;
    }
}
