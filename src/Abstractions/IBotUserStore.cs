using Bot.Library.Models;

namespace Bot.Library.Abstractions;

/// <summary>
/// The persistence surface the library needs for user records,
/// independent of whichever ORM or connection pool implements it.
/// </summary>
public interface IBotUserStore
{
    /// <summary>
    /// Returns null when no user has that id.
    /// </summary>
    public Task<UserInfo?> GetAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Persists a brand-new user and returns the instance as it
    /// stands afterwards.
    /// </summary>
    public Task<UserInfo> InsertAsync(UserInfo userInfo, CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves changes to a user who already exists; brand-new users go through InsertAsync.
    /// </summary>
    public Task UpdateAsync(UserInfo userInfo, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks the user trashed — a soft delete, reversible with
    /// <see cref="RestoreAsync"/>.
    /// </summary>
    /// <returns>True when a user with that id was there to trash,
    /// false when no user with that id exists.</returns>
    public Task<bool> TrashAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Undoes <see cref="TrashAsync"/>.
    /// </summary>
    /// <returns>True when a trashed user with that id was there to
    /// restore, false when no user with that id exists at all.</returns>
    public Task<bool> RestoreAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds a user by id, trashed or not.
    /// </summary>
    public Task<UserInfo?> GetIncludingTrashedAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// One page of matching users; skip and take select the slice.
    /// </summary>
    public Task<IReadOnlyList<UserInfo>> ListAsync(BotUserFilter filter, int skip, int take, CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts every user matching the filter, whatever the page.
    /// </summary>
    public Task<long> CountAsync(BotUserFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Permanently removes the row — not the soft, recoverable
    /// <see cref="TrashAsync"/>.
    /// </summary>
    /// <returns>True when a row was removed, false when no user with
    /// that id was there to begin with.</returns>
    public Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default);
}
