// Stand-in for the host's settings table: an in-memory, thread-safe IBotSettingsStore with one
// record per bot id, keeping its own copies as a database would.
using Bot.Library.Abstractions;
using Bot.Library.Models;

namespace Bot.Library.Stubs;

public class InMemorySettingsStore : IBotSettingsStore
{
    private readonly object _gate = new();
    private readonly Dictionary<string, BotSettings> _settings = new();

    /// <summary>Null when nothing was saved for this bot yet.</summary>
    public Task<BotSettings?> GetAsync(string botId, CancellationToken cancellationToken = default)
    {
        lock (_gate)
            return Task.FromResult(_settings.TryGetValue(botId, out var stored) ? StoredCopy.Of(stored) : null);
    }

    public Task SaveAsync(BotSettings settings, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            var stored = StoredCopy.Of(settings);
            stored.LastModified = DateTime.UtcNow;
            stored.Created = _settings.TryGetValue(stored.ID, out var earlier) ? earlier.Created : stored.LastModified;
            _settings[stored.ID] = stored;
        }

        return Task.CompletedTask;
    }
}
