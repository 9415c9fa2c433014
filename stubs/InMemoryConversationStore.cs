// Stand-in for the host's conversation table: an in-memory, thread-safe IConversationStore keyed by
// bot and user, keeping its own copies of the records as a database would.
using Bot.Library.Abstractions;
using Bot.Library.Models;

namespace Bot.Library.Stubs;

public class InMemoryConversationStore : IConversationStore
{
    private readonly object _gate = new();
    private readonly Dictionary<(string BotId, string UserId), ConversationState> _conversations = new();

    public Task<ConversationState?> GetAsync(string botId, string userId, CancellationToken cancellationToken = default)
    {
        lock (_gate)
            return Task.FromResult(_conversations.TryGetValue((botId, userId), out var stored) ? handOut(stored) : null);
    }

    public Task<ConversationState> InsertAsync(ConversationState conversation, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            var stored = StoredCopy.Of(conversation);
            stored.ID = Guid.NewGuid().ToString("N");
            stored.Created = stored.LastModified = DateTime.UtcNow;
            _conversations[(stored.BotId, stored.UserId)] = stored;
            return Task.FromResult(handOut(stored));
        }
    }

    public Task UpdateAsync(ConversationState conversation, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            var stored = StoredCopy.Of(conversation);
            stored.LastModified = DateTime.UtcNow;
            _conversations[(stored.BotId, stored.UserId)] = stored;
        }

        return Task.CompletedTask;
    }

    public Task DeleteAsync(ConversationState conversation, CancellationToken cancellationToken = default)
    {
        lock (_gate)
            _conversations.Remove((conversation.BotId, conversation.UserId));
        return Task.CompletedTask;
    }

    private static ConversationState handOut(ConversationState stored)
    {
        var copy = StoredCopy.Of(stored);
        copy.MakeClean();
        return copy;
    }
}
