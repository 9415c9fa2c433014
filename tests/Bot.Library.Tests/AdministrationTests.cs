/*
 * Exercises IBotAdministration through a full TestHost. Most tests first send "hello" so that the
 * dispatcher creates the user record for user "7", then act through Admin and read the result back
 * through Admin or the host's stores. PurgePolicy checks UserPurgePolicy.ShouldPurge directly
 * against a fixed cutoff. The purge test drives it end to end.
 */
using Bot.Library.Abstractions;
using Bot.Library.Models;

namespace Bot.Library.Tests;

public class AdministrationTests
{
    /// <summary>
    /// The 10-minute timeout is what SettingsFallBackToTheOptionsWhenNothingIsStored expects to
    /// read back.
    /// </summary>
    private readonly TestHost _host = new(options => options.DialogTimeout = TimeSpan.FromMinutes(10));
    private IBotAdministration Admin => _host.Get<IBotAdministration>();

    [Fact]
    public async Task BlockRecordsWhoWhenAndWhyAndUnblockClearsItAll()
    {
        await _host.SendAsync("hello");

        Assert.True(await Admin.BlockAsync("7", "admin", "spam"));
        var blocked = await Admin.GetUserAsync("7");
        Assert.Equal((true, "admin", "spam"), (blocked.Blocked, blocked.BlockedBy, blocked.BlockedReason));
        // A one-minute window up to now, so the exact time of the block need not be known.
        Assert.InRange(blocked.BlockedAt!.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

        Assert.True(await Admin.UnblockAsync("7"));
        var unblocked = await Admin.GetUserAsync("7");
        // Unblocking resets all four block fields, not just the flag.
        Assert.Equal((false, null, null, null), (unblocked.Blocked, unblocked.BlockedAt, unblocked.BlockedBy, unblocked.BlockedReason));
    }

    [Fact]
    public async Task TrashAndRestoreAUser()
    {
        await _host.SendAsync("hello");

        Assert.True(await Admin.TrashAsync("7"));
        Assert.NotNull((await Admin.GetUserAsync("7")).Trashed);
        Assert.True(await Admin.RestoreAsync("7"));
        Assert.Null((await Admin.GetUserAsync("7")).Trashed);
    }

    [Fact]
    public async Task DeleteRemovesTheUserWithTheirConversation()
    {
        await _host.SendAsync("hello");

        Assert.True(await Admin.DeleteAsync("7"));
        // GetIncludingTrashedAsync is used so that a trashed record would still be found; null
        // proves the record is really gone.
        Assert.Null(await _host.Users.GetIncludingTrashedAsync("7"));
        Assert.Null(await _host.ConversationAsync());
        // A second delete of the same id reports false.
        Assert.False(await Admin.DeleteAsync("7"));
    }

    [Fact]
    public async Task ListAndCountApplyTheFilter()
    {
        await _host.SendAsync("hello", userId: 1, firstName: "Ann");
        await _host.SendAsync("hello", userId: 2, firstName: "Bob");
        await _host.SendAsync("hello", userId: 3, firstName: "Cid");
        await Admin.BlockAsync("2", "admin", "spam");

        var blocked = await Admin.ListUsersAsync(new BotUserFilter { Blocked = true }, 0, 10);
        Assert.Equal("Bob", Assert.Single(blocked).FirstName);
        // Three users, of whom only Bob is blocked, so filtering on Blocked = false counts Ann and
        // Cid: 2.
        Assert.Equal(2, await Admin.CountUsersAsync(new BotUserFilter { Blocked = false }));
    }

    [Fact]
    public async Task GetConversationReadsThisBotsConversationOfTheUser()
    {
        await _host.SendAsync("hello");
        var conversation = await Admin.GetConversationAsync("7");
        // The chat id is 7 because SendAsync defaults the chat id to the user id.
        Assert.Equal((TestHost.BotId, 7L), (conversation!.BotId, conversation.ChatId));
    }

    /// <summary>
    /// A fixed cutoff makes every row independent of the clock; idleMinutes and trashedMinutes are
    /// offsets from it.
    /// </summary>
    private static readonly DateTime Cutoff = new(2026, 6, 1, 12, 0, 0, DateTimeKind.Utc);

    [Theory]
    [InlineData(true, false, "", null, -60, false)]   // blocked is kept
    [InlineData(false, true, "", null, -60, false)]   // a dialog in progress is kept
    [InlineData(false, false, "Nick", null, -60, false)]
    [InlineData(false, false, "Nick", -1, 60, true)]  // trashed before the cutoff goes, nickname or not
    [InlineData(false, false, "", null, -60, true)]   // idle goes
    [InlineData(false, false, "", null, 0, false)]    // exactly at the cutoff stays
    public void PurgePolicy(bool blocked, bool dialog, string nickName, int? trashedMinutes, int idleMinutes, bool purged)
    {
        var user = new UserInfo
        {
            Blocked = blocked,
            NickName = nickName,
            Trashed = trashedMinutes is { } t ? Cutoff.AddMinutes(t) : null,
            LastModified = Cutoff.AddMinutes(idleMinutes),
        };
        Assert.Equal(purged, UserPurgePolicy.ShouldPurge(user, dialog, Cutoff));
    }

    [Fact]
    public async Task PurgeDeletesIdleUsersWithTheirConversationsUnlessKept()
    {
        await _host.SendAsync("hello", userId: 1);
        await _host.SendAsync("hello", userId: 2);
        // User 3 starts the "steps" dialog, leaving a dialog in progress, which the policy keeps.
        await _host.SendAsync("start steps", userId: 3);
        // The 50 ms wait exceeds the 10 ms period, so all three users count as idle.
        await Task.Delay(50);

        // The callback keeps user "2", and user "3" is kept for its dialog, so only user "1" is
        // purged and its conversation is removed with it.
        var purged = await Admin.PurgeUsersAsync(TimeSpan.FromMilliseconds(10), (user, _) => Task.FromResult(user.ID == "2"));

        Assert.Equal(1, purged);
        Assert.Null(await _host.Users.GetIncludingTrashedAsync("1"));
        Assert.Null(await _host.ConversationAsync(1));
        Assert.NotNull(await _host.Users.GetAsync("2"));
        Assert.NotNull(await _host.Users.GetAsync("3"));
    }

    [Fact]
    public async Task PurgeRefusesAZeroOrNegativePeriod()
    {
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Admin.PurgeUsersAsync(TimeSpan.Zero));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Admin.PurgeUsersAsync(TimeSpan.FromDays(-1)));
    }

    [Fact]
    public async Task SettingsFallBackToTheOptionsWhenNothingIsStored()
    {
        var settings = await Admin.GetSettingsAsync();
        Assert.Equal((TestHost.BotId, TimeSpan.FromMinutes(10)), (settings.ID, settings.DialogTimeout));
    }

    [Fact]
    public async Task SavedSettingsGoUnderThisBotAndIntoTheLiveOptions()
    {
        // The ID given is ignored: the settings are saved under this bot's id and also replace the
        // DialogTimeout in the live BotOptions.
        await Admin.SaveSettingsAsync(new BotSettings { ID = "other-bot", DialogTimeout = TimeSpan.FromMinutes(3) });

        Assert.Null(await _host.Settings.GetAsync("other-bot"));
        Assert.Equal(TimeSpan.FromMinutes(3), (await _host.Settings.GetAsync(TestHost.BotId))!.DialogTimeout);
        Assert.Equal(TimeSpan.FromMinutes(3), _host.Get<BotOptions>().DialogTimeout);
    }
}
