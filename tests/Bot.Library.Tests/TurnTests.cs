/*
 * Drives whole turns through a TestHost as the user "7" named Ann and checks the replies sent to
 * Telegram and the records left in the user and conversation stores. A dialog keyed "steps" asks
 * "Name?", then "City?", then answers "Name from City", which lets the tests trace how its step
 * and state are saved between updates. Each test then covers one path: profile updates, blocking,
 * the built-in commands, cancelling, expiry, callbacks, failing steps, and two concurrent turns of
 * one user.
 */
using Bot.Library.Abstractions;
using Bot.Library.Models;
using Bot.Library.Stubs;
using Microsoft.Extensions.DependencyInjection;

namespace Bot.Library.Tests;

public class TurnTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts with its own host and empty
    /// stores.
    /// </summary>
    private readonly TestHost _host = new();

    [Fact]
    public async Task AFirstMessageStoresTheUserAndConversationAndFallsBack()
    {
        await _host.SendAsync("hello there");

        var user = await _host.Users.GetAsync("7");
        // A first message is enough to store the sender's profile, with the bot's name in
        // LastModifiedByBot.
        Assert.Equal(("Ann", "ann_7", "en", "TestBot"), (user!.FirstName, user.UserName, user.LanguageCode, user.LastModifiedByBot));
        var conversation = await _host.ConversationAsync();
        // The conversation record is keyed by bot and user, and it keeps the chat the message came
        // from (7 by default).
        Assert.Equal((TestHost.BotId, "7", 7L), (conversation!.BotId, conversation.UserId, conversation.ChatId));
        Assert.Equal("fallback: hello there", _host.LastReply);
    }

    [Fact]
    public async Task AChangedProfileIsSavedOnTheNextMessage()
    {
        await _host.SendAsync("hello");
        await _host.SendAsync("hello", firstName: "Anna");
        Assert.Equal("Anna", (await _host.Users.GetAsync("7"))!.FirstName);
    }

    [Fact]
    public async Task ABlockedUserGetsNoReplyAndStartsNoDialog()
    {
        await _host.SendAsync("hello");
        // The user is blocked after a first turn, so the one message sent to Telegram is the
        // earlier fallback reply.
        await _host.Get<IBotAdministration>().BlockAsync("7", "admin", "spam");

        await _host.SendAsync("start steps");

        // Assert.Single proves the blocked turn sent nothing.
        Assert.Single(_host.Telegram.Messages);
        Assert.Null((await _host.ConversationAsync())!.DialogKey);
    }

    [Theory]
    [InlineData("/debug")]
    [InlineData("/Debug@SomeBot extra")]
    public async Task DebugNamesTheUserAndTheConversation(string command)
    {
        await _host.SendAsync(command);
        var conversation = await _host.ConversationAsync();
        Assert.Equal($"Hi, Ann\r\nYour id is 7\r\nConversation id is {conversation!.ID}", _host.LastReply);
    }

    [Fact]
    public async Task CancelWithNothingRunningSaysSo()
    {
        await _host.SendAsync("/cancel");
        // Ann comes from the sender's first name, which each reply takes from the current update.
        Assert.Equal("Nothing to cancel, Ann — we are not in the middle of anything.", _host.LastReply);
    }

    [Fact]
    public async Task CancelEndsAWaitingDialogAndNamesIt()
    {
        await _host.SendAsync("start steps");
        await _host.SendAsync("/cancel");
        Assert.Equal("Ok, Ann — steps cancelled.", _host.LastReply);
        Assert.Null((await _host.ConversationAsync())!.DialogKey);
    }

    [Fact]
    public async Task AnUnregisteredCommandGoesOnToTheFallback()
    {
        // An unmatched slash command is not refused; it is treated as ordinary text.
        await _host.SendAsync("/foo");
        Assert.Equal("fallback: /foo", _host.LastReply);
    }

    [Fact]
    public async Task ADialogWaitsBetweenUpdatesAndResumesWithItsState()
    {
        await _host.SendAsync("start steps");
        Assert.Equal("Name?", _host.LastReply);
        var waiting = await _host.ConversationAsync();
        // After the first step, the dialog waits at step 1 with no state saved yet.
        Assert.Equal(("steps", 1, (string?)null), (waiting!.DialogKey, waiting.DialogStep, waiting.StateData));

        await _host.SendAsync("Bea");
        Assert.Equal("City?", _host.LastReply);
        waiting = await _host.ConversationAsync();
        // The dialog's state is stored as JSON between updates, and DialogStep moves on by one
        // with each answer.
        Assert.Equal((2, """{"Name":"Bea"}"""), (waiting!.DialogStep, waiting.StateData));

        await _host.SendAsync("Oslo");
        Assert.Equal("Bea from Oslo", _host.LastReply);
        var ended = await _host.ConversationAsync();
        // Finishing the dialog clears all three fields, setting the step back to 0, not only the
        // key.
        Assert.Equal((null, 0, null), (ended!.DialogKey, ended.DialogStep, ended.StateData));
    }

    [Fact]
    public async Task TurnsOfOneUserFromTwoChatsRunOneAfterTheOther()
    {
        var conversations = new InMemoryConversationStore();
        var host = new TestHost(before: services => services.AddSingleton<IConversationStore>(new SlowLoads(conversations)));
        await host.SendAsync("start steps");

        // Both turns belong to the same user, so they share one conversation record even though
        // one comes from chat -100. If they overlapped, both would load step 1 and both would
        // reply "City?". One "City?" followed by "Bea from Oslo" shows the second turn loaded the
        // record only after the first had saved it.
        await Task.WhenAll(host.SendAsync("Bea"), host.SendAsync("Oslo", chatId: -100));

        Assert.Single(host.Telegram.Messages, m => m.Text == "City?");
        Assert.Equal("Bea from Oslo", host.LastReply);
        Assert.Null((await conversations.GetAsync(TestHost.BotId, TestHost.UserId.ToString()))!.DialogKey);
    }

    /// <summary>Waits after each load, so two turns let in together both read the same record.</summary>
    private sealed class SlowLoads(IConversationStore inner) : IConversationStore
    {
        public async Task<ConversationState?> GetAsync(string botId, string userId, CancellationToken cancellationToken = default)
        {
            var conversation = await inner.GetAsync(botId, userId, cancellationToken);
            await Task.Delay(100, cancellationToken);
            return conversation;
        }

        public Task<ConversationState> InsertAsync(ConversationState conversation, CancellationToken cancellationToken = default) => inner.InsertAsync(conversation, cancellationToken);
        public Task UpdateAsync(ConversationState conversation, CancellationToken cancellationToken = default) => inner.UpdateAsync(conversation, cancellationToken);
        public Task DeleteAsync(ConversationState conversation, CancellationToken cancellationToken = default) => inner.DeleteAsync(conversation, cancellationToken);
    }

    [Fact]
    public async Task CancelDialogTellsTheConversationEnded()
    {
        await _host.SendAsync("start steps");
        // A plain "cancel" answer inside the dialog ends it with its own reply. This is a
        // different path from the "/cancel" command.
        await _host.SendAsync("cancel");
        Assert.Equal("Conversation ended", _host.LastReply);
        Assert.Null((await _host.ConversationAsync())!.DialogKey);
    }

    [Fact]
    public async Task MessagesQueuedForCleaningAreEditedBackWhenTheDialogEnds()
    {
        await _host.SendAsync("start steps");
        await _host.SendAsync("clean");
        var cleaned = _host.Telegram.Messages.Single(m => m.Text == "Pick one");
        // The "Pick one" message has no keyboard left on it by the time the dialog ends.
        Assert.Null(cleaned.ReplyMarkup);
    }

    [Fact]
    public async Task AStaleDialogIsResetWithANotice()
    {
        // With a 1 ms timeout, the 50 ms pause makes the waiting dialog stale before the next
        // message arrives.
        var host = new TestHost(options => options.DialogTimeout = TimeSpan.FromMilliseconds(1));
        await host.SendAsync("start steps");
        await Task.Delay(50);

        await host.SendAsync("Bea");

        Assert.Contains(host.Telegram.Messages, m => m.Text == "That took a while, so I have started over. Just tell me again what you need.");
        // After the notice, the same text is handled again as if no dialog were running, so it
        // reaches the fallback.
        Assert.Equal("fallback: Bea", host.LastReply);
        Assert.Null((await host.ConversationAsync())!.DialogKey);
    }

    [Fact]
    public async Task ACallbackWithNoDialogGoesToTheController()
    {
        await _host.PressAsync("ping");
        Assert.Equal("callback: ping", _host.LastReply);
    }

    [Fact]
    public async Task ACallbackToADialogWithoutHandlingIsRefusedByName()
    {
        await _host.SendAsync("start steps");
        await _host.PressAsync("ping");
        Assert.Equal("I don't like callbacks in the steps dialog!", _host.LastReply);
        // Refusing the callback leaves the dialog running.
        Assert.Equal("steps", (await _host.ConversationAsync())!.DialogKey);
    }

    [Theory]
    [InlineData("fail-exec", false, "^Nope, not today$")]
    [InlineData("fail-security", false, "^You are not allowed to do that.$")]
    [InlineData("fail-other", false, "^Something went wrong. If you report this, quote: [0-9a-f]{8}$")]
    [InlineData("fail-other", true, @"^InvalidOperationException: boom \[[0-9a-f]{8}\]$")]
    [InlineData("jump", false, "^Something went wrong. If you report this, quote: [0-9a-f]{8}$")]
    public async Task AFailingStepIsReportedAndEndsTheDialog(string answer, bool verbose, string expected)
    {
        var host = new TestHost(options => options.VerboseErrors = verbose);
        await host.SendAsync("start steps");

        await host.SendAsync(answer);

        Assert.Matches(expected, host.LastReply);
        Assert.Null((await host.ConversationAsync())!.DialogKey);
    }
}
