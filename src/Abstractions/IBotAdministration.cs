using Bot.Library.Models;
using Telegram.Bot.Types;

namespace Bot.Library.Abstractions;

/// <summary>
/// The administrative surface of a user: block, unblock, trash,
/// restore, delete. Everything an operator (or the bot itself,
/// enforcing it) does to a user's status.
/// </summary>
public interface IBotAdministration
{
    /// <summary>
    /// Marks the user blocked, recording who did it and why. A blocked user is never purged by the
    /// idle sweep.
    /// </summary>
    public Task<bool> BlockAsync(string id, string by, string reason, CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears a block so the user can reach the bot again.
    /// </summary>
    public Task<bool> UnblockAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Soft delete: reversible with RestoreAsync, unlike DeleteAsync.
    /// </summary>
    public Task<bool> TrashAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Undoes TrashAsync for a user trashed earlier.
    /// </summary>
    public Task<bool> RestoreAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Permanently deletes the user from the store. Not recoverable.
    /// </summary>
    /// <returns>True when the store actually removed a row, false
    /// when no user with that id was there to begin with.</returns>
    public Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// One page of users matching the filter; skip and take page through the matches.
    /// </summary>
    public Task<IReadOnlyList<UserInfo>> ListUsersAsync(BotUserFilter filter, int skip, int take, CancellationToken cancellationToken = default);

    /// <summary>
    /// Total matches for the same filter, for paging alongside ListUsersAsync.
    /// </summary>
    public Task<long> CountUsersAsync(BotUserFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// One user by id, whatever state it is in (even trashed).
    /// </summary>
    public Task<UserInfo> GetUserAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// The conversation a user is currently in with this bot, if
    /// any.
    /// </summary>
    public Task<ConversationState?> GetConversationAsync(string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Trashes every user not seen for longer than <paramref name="idleFor"/>,
    /// skipping anyone <paramref name="keep"/> returns true for.
    /// </summary>
    /// <returns>How many users were trashed.</returns>
    public Task<int> PurgeUsersAsync(TimeSpan idleFor, Func<UserInfo, CancellationToken, Task<bool>>? keep = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// This bot's settings.
    /// </summary>
    public Task<BotSettings> GetSettingsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces this bot's settings as a whole.
    /// </summary>
    public Task SaveSettingsAsync(BotSettings settings, CancellationToken cancellationToken = default);
}
