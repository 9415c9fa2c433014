using Telegram.Bot.Types;

namespace Bot.Library.Abstractions;

/// <summary>
/// Runs the transport-neutral pipeline for one incoming update.
/// </summary>
public interface IBotUpdateDispatcher
{
    /// <summary>
    /// Handles one incoming update end to end.
    /// </summary>
    public Task DispatchAsync(Update update, CancellationToken cancellationToken = default);
}
