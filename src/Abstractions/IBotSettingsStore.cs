using Bot.Library.Models;

namespace Bot.Library.Abstractions;

/// <summary>
/// The settings one bot account's operator configured: what the bot
/// answers to, who may use it, and so on. One row per account.
/// </summary>
public interface IBotSettingsStore
{
    /// <summary>
    /// The settings saved for the given bot.
    /// </summary>
    Task<BotSettings> GetAsync(string botId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Upsert: creates this bot's settings row if it does not exist
    /// yet, replaces it if it does.
    /// </summary>
    Task SaveAsync(BotSettings settings, CancellationToken cancellationToken = default);
}
