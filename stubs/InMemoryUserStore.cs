// Stand-in for the host's user table: an in-memory, thread-safe IBotUserStore that keeps its own
// copies of the records, as a database would.
using Bot.Library.Abstractions;
using Bot.Library.Models;

namespace Bot.Library.Stubs;

public class InMemoryUserStore : IBotUserStore
{
    private readonly object _gate = new();
    private readonly Dictionary<string, UserInfo> _users = new();

    public Task<UserInfo?> GetAsync(string id, CancellationToken cancellationToken = default)
    {
        lock (_gate)
            return Task.FromResult(_users.TryGetValue(id, out var user) && user.Trashed is null ? handOut(user) : null);
    }

    public Task<UserInfo?> GetIncludingTrashedAsync(string id, CancellationToken cancellationToken = default)
    {
        lock (_gate)
            return Task.FromResult(_users.TryGetValue(id, out var user) ? handOut(user) : null);
    }

    /// <summary>A trashed user writing again is restored, keeping the block and every other field.</summary>
    public Task<UserInfo> InsertAsync(UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            var now = DateTime.UtcNow;
            if (_users.TryGetValue(userInfo.ID, out var existing))
            {
                if (existing.Trashed is null)
                    throw new InvalidOperationException($"A user with id {userInfo.ID} already exists");
                existing.Trashed = null;
                existing.AutoRestoredAt = now;
                existing.LastModified = now;
                return Task.FromResult(handOut(existing));
            }

            var stored = StoredCopy.Of(userInfo);
            stored.Created = now;
            stored.LastModified = now;
            _users[stored.ID] = stored;
            return Task.FromResult(handOut(stored));
        }
    }

    public Task UpdateAsync(UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            if (_users.ContainsKey(userInfo.ID))
            {
                var stored = StoredCopy.Of(userInfo);
                stored.LastModified = DateTime.UtcNow;
                _users[stored.ID] = stored;
            }
        }

        return Task.CompletedTask;
    }

    public Task<bool> TrashAsync(string id, CancellationToken cancellationToken = default)
        => change(id, user => user.Trashed = DateTime.UtcNow);

    public Task<bool> RestoreAsync(string id, CancellationToken cancellationToken = default)
        => change(id, user => user.Trashed = null);

    public Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        lock (_gate)
            return Task.FromResult(_users.Remove(id));
    }

    public Task<IReadOnlyList<UserInfo>> ListAsync(BotUserFilter filter, int skip, int take, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            IReadOnlyList<UserInfo> page = matching(filter).OrderBy(u => u.ID, StringComparer.Ordinal)
                .Skip(skip).Take(take).Select(handOut).ToList();
            return Task.FromResult(page);
        }
    }

    public Task<long> CountAsync(BotUserFilter filter, CancellationToken cancellationToken = default)
    {
        lock (_gate)
            return Task.FromResult((long)matching(filter).Count());
    }

    private IEnumerable<UserInfo> matching(BotUserFilter filter)
        => _users.Values.Where(u =>
            (filter.Search is not { } search
             || new[] { u.ID, u.UserName, u.FirstName, u.LastName, u.NickName }
                 .Any(field => field?.Contains(search, StringComparison.OrdinalIgnoreCase) == true))
            && (filter.Blocked is not { } blocked || u.Blocked == blocked)
            && (filter.Trashed is not { } trashed || (u.Trashed is not null) == trashed));

    private Task<bool> change(string id, Action<UserInfo> apply)
    {
        lock (_gate)
        {
            if (!_users.TryGetValue(id, out var user))
                return Task.FromResult(false);
            apply(user);
            return Task.FromResult(true);
        }
    }

    private static UserInfo handOut(UserInfo stored)
    {
        var copy = StoredCopy.Of(stored);
        copy.MakeClean();
        return copy;
    }
}
