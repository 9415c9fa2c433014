using System.Collections.Generic;
using Bot.Library.Abstractions;
using Bot.Library.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bot.Library;

/// <summary>The host's administration facade over a bot's state: manage users, purge the silent,
/// read and change the durable settings. All of it persists at once through the injected stores.
/// Scoped, so register it scoped next to the others.</summary>
public class BotAdministration : IBotAdministration
{
    private readonly IBotUserStore _users;
    private readonly IConversationStore _conversations;
    private readonly IBotSettingsStore _settings;
    private readonly BotOptions _options;
    private readonly ILogger _log;

    /// <summary>
    /// Page size used to read the whole user set before purging; a page shorter than this ends the
    /// read.
    /// </summary>
    private const int PurgePageSize = 500;

    public BotAdministration(IBotUserStore users, IConversationStore conversations, IBotSettingsStore settings, BotOptions options, ILoggerFactory? loggerFactory = null)
    {
        _users = users;
        _conversations = conversations;
        _settings = settings;
        _options = options;
        _log = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<BotAdministration>();
    }

    public async Task<bool> BlockAsync(string id, string? by, string? reason, CancellationToken cancellationToken = default)
    {
        // Trashed users are included, so a user can be blocked or unblocked while in the trash.
        var u = await _users.GetIncludingTrashedAsync(id, cancellationToken);
        if (u is null)
            return false;

        // The block fields are overwritten on every call, so blocking an already blocked user
        // restamps when, by whom and why.
        u.Blocked = true;
        u.BlockedAt = DateTime.UtcNow;
        u.BlockedBy = by;
        u.BlockedReason = reason;

        await _users.UpdateAsync(u, cancellationToken);
        _log.LogWarning("Blocked bot user {UserId} by {BlockedBy}: {Reason}", id, by ?? "(unstated)", reason ?? "(unstated)");
        return true;
    }

    public async Task<bool> UnblockAsync(string id, CancellationToken cancellationToken = default)
    {
        var u = await _users.GetIncludingTrashedAsync(id, cancellationToken);
        if (u is null)
            return false;

        // Every block field is cleared together, so an unblocked user carries no leftover block
        // detail.
        u.Blocked = false;
        u.BlockedAt = null;
        u.BlockedBy = null;
        u.BlockedReason = null;

        await _users.UpdateAsync(u, cancellationToken);
        _log.LogWarning("Unblocked bot user {UserId}", id);
        return true;
    }

    public Task<bool> TrashAsync(string id, CancellationToken cancellationToken = default)
        => _users.TrashAsync(id, cancellationToken);

    public Task<bool> RestoreAsync(string id, CancellationToken cancellationToken = default)
        => _users.RestoreAsync(id, cancellationToken);

    public async Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        // The conversation is read before the user is deleted; if the user delete reports false,
        // the conversation is left untouched and false is returned.
        var c = await _conversations.GetAsync(_options.BotId, id, cancellationToken);
        if (!await _users.DeleteAsync(id, cancellationToken))
            return false;

        /* The state goes with the user. */
        if (c is not null)
            await _conversations.DeleteAsync(c, cancellationToken);

        _log.LogWarning("Deleted bot user {UserId} and their conversation", id);
        return true;
    }

    public Task<IReadOnlyList<UserInfo>> ListUsersAsync(BotUserFilter filter, int skip, int take, CancellationToken cancellationToken = default)
        => _users.ListAsync(filter, skip, take, cancellationToken);

    public Task<long> CountUsersAsync(BotUserFilter filter, CancellationToken cancellationToken = default)
        => _users.CountAsync(filter, cancellationToken);

    public Task<UserInfo?> GetUserAsync(string id, CancellationToken cancellationToken = default)
        => _users.GetIncludingTrashedAsync(id, cancellationToken);

    public Task<ConversationState?> GetConversationAsync(string userId, CancellationToken cancellationToken = default)
        => _conversations.GetAsync(_options.BotId, userId, cancellationToken);

    /// <summary>
    /// Deletes the users that <see cref="UserPurgePolicy"/> judges purgeable against an idle period of
    /// <paramref name="idleFor"/>, unless the host's <paramref name="keep"/> callback holds them back.
    /// A deleted user's conversation goes with them. Returns how many were deleted.
    /// </summary>
    /// <remarks>
    /// Run it on demand or on a cron of the host's own; there is no background loop here.
    /// </remarks>
    public async Task<int> PurgeUsersAsync(TimeSpan idleFor, Func<UserInfo, CancellationToken, Task<bool>>? keep = null, CancellationToken cancellationToken = default)
    {
        // Rejected up front: with a zero or negative period the cutoff would be now or later.
        if (idleFor <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(idleFor), idleFor, "The idle period must be positive; a zero or negative one would consider every user.");

        // Users idle since before this instant are candidates; an idleFor of 30 days run at noon
        // on the 31st gives noon on the 1st.
        var cutoff = DateTime.UtcNow - idleFor;

        /* Every user is read before any of them is deleted: deleting while the page cursor walks the
           set would shift what each page holds mid-pass. */
        var candidates = await readEveryUserAsync(cancellationToken);

        var purged = 0;
        foreach (var user in candidates)
        {
            // Checked once per user, so a cancelled purge stops between deletions and leaves those
            // already made in place.
            cancellationToken.ThrowIfCancellationRequested();

            var conversation = await _conversations.GetAsync(_options.BotId, user.ID, cancellationToken);

            // The second argument tells the policy whether this user has a dialog recorded on
            // their conversation.
            if (!UserPurgePolicy.ShouldPurge(user, conversation?.DialogKey is not null, cutoff))
                continue;

            // The host callback runs only for users the policy already judged purgeable.
            if (keep is not null && await keep(user, cancellationToken))
                continue;

            /* Gone already, deleted by something else in the meantime: not this pass's deletion. */
            if (!await _users.DeleteAsync(user.ID, cancellationToken))
                continue;

            /* The conversation goes with the user. */
            if (conversation is not null)
                await _conversations.DeleteAsync(conversation, cancellationToken);

            purged++;
            _log.LogInformation("Purged bot user {UserId}, idle since {LastModified:u}", user.ID, user.LastModified);
        }

        _log.LogInformation("Purged {Purged} of {Candidates} bot user(s) against an idle period of {IdleFor}", purged, candidates.Count, idleFor);
        return purged;
    }

    // -- settings ----------------------------------------------------------------------------

    public async Task<BotSettings> GetSettingsAsync(CancellationToken cancellationToken = default)
        => await _settings.GetAsync(_options.BotId, cancellationToken) ?? fromOptions();

    public async Task SaveSettingsAsync(BotSettings newSettings, CancellationToken cancellationToken = default)
    {
        // The ID is forced to this bot's identifier, so a caller cannot save settings under
        // another bot.
        newSettings.ID = _options.BotId;
        await _settings.SaveAsync(newSettings, cancellationToken);

        /* Keep the in-memory options in step with the store, so a running engine agrees with the host. */
        _options.PurgeUsersIdleFor = newSettings.PurgeUsersIdleFor;
        // Changes land on the shared BotOptions instance, so later timeout and purge checks read
        // the new values.
        _options.DialogTimeout = newSettings.DialogTimeout;
        _log.LogInformation("Bot settings saved: PurgeUsersIdleFor={PurgeUsersIdleFor}, DialogTimeout={DialogTimeout}", newSettings.PurgeUsersIdleFor, newSettings.DialogTimeout);
    }

    /// <summary>The configured defaults as a settings object — what settings read before the store
    /// holds a record of their own.</summary>
    private BotSettings fromOptions()
        => new()
        {
            ID = _options.BotId,
            PurgeUsersIdleFor = _options.PurgeUsersIdleFor,
            DialogTimeout = _options.DialogTimeout,
        };

    private async Task<List<UserInfo>> readEveryUserAsync(CancellationToken cancellationToken)
    {
        var all = new List<UserInfo>();

        while (true)
        {
            // all.Count is the skip, so each page starts where the previous one ended; with 500
            // per page the third read skips 1000.
            var page = await _users.ListAsync(new BotUserFilter(), all.Count, PurgePageSize, cancellationToken);
            // An empty page ends the loop, including on a set whose size is an exact multiple of
            // the page size.
            if (page.Count is 0)
                break;

            all.AddRange(page);

            /* A short page is the end of the set. */
            if (page.Count < PurgePageSize)
                break;
        }

        return all;
    }
}
