using Bot.Library.Models;

namespace Bot.Library.Abstractions;

/// <summary>
/// The persistence surface this library needs for conversation state,
/// independent of whichever ORM or connection pool implements it.
/// </summary>
public interface IConversationStore
{
    /// <summary>
    /// A conversation is keyed by bot and user together; null when none exists.
    /// </summary>
    public Task<ConversationState?> GetAsync(string botId, string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the stored instance, which the caller should keep using.
    /// </summary>
    public Task<ConversationState> InsertAsync(ConversationState conversation, CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves changes to a conversation that was inserted earlier.
    /// </summary>
    public Task UpdateAsync(ConversationState conversation, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the conversation, ending it for that bot and user.
    /// </summary>
    public Task DeleteAsync(ConversationState conversation, CancellationToken cancellationToken = default);
}
