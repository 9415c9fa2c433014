/*
 * Checks the engine's setup: argument checks when the engine is registered and when dialogs are
 * registered, replacing the default text provider, and how bot settings move between the options
 * and the settings store. The last two tests call LoadBotSettingsAsync directly. The first run
 * writes the options into an empty store, and a later run takes the stored record instead.
 */
using Bot.Library.Abstractions;
using Bot.Library.Models;
using Microsoft.Extensions.DependencyInjection;
using Telegram.Bot;

namespace Bot.Library.Tests;

public class WiringTests
{
    [Fact]
    public void AddBotEngineRejectsABlankBotId()
    {
        // The client's HTTP calls go to a stub handler, so no network is used.
        var client = new TelegramBotClient("123456:test-token", new HttpClient(new Stubs.TelegramBotApiStub()));
        Assert.Throws<ArgumentException>(() =>
            new ServiceCollection().AddBotEngine(client, options => options.BotId = " ", _ => { }));
    }

    [Fact]
    public void DialogKeysMustBeGivenAndUniqueWhateverTheirCase()
    {
        var builder = new DialogRegistrationBuilder().Add<StepsDialog>("steps");
        Assert.Throws<ArgumentException>(() => builder.Add<StepsDialog>(" "));
        // Keys are compared without regard to case, so "STEPS" clashes with "steps".
        Assert.Throws<ArgumentException>(() => builder.Add<StepsDialog>("STEPS"));
    }

    [Fact]
    public async Task AnUnknownDialogKeyEndsInTheFaultReply()
    {
        var host = new TestHost();
        await host.SendAsync("start nosuch");
        // A dialog key that was never registered fails the turn with the generic fault reply.
        Assert.Matches("^Something went wrong. If you report this, quote: [0-9a-f]{8}$", host.LastReply);
    }

    [Fact]
    public async Task AHostsOwnTextProviderIsTheOneThatAnswers()
    {
        // The host's own IBotTextProvider, registered first, is the one that answers.
        var host = new TestHost(before: services => services.AddSingleton<IBotTextProvider, TerseText>());
        await host.SendAsync("/cancel");
        Assert.Equal("Nothing here, Ann", host.LastReply);
    }

    private sealed class TerseText : DefaultBotTextProvider
    {
        public override string NothingToCancel(BotTextContext context, string firstName) => "Nothing here, " + firstName;
    }

    [Fact]
    public async Task FirstStartSeedsTheStoreFromTheOptions()
    {
        var host = new TestHost(options =>
        {
            options.DialogTimeout = TimeSpan.FromMinutes(10);
            options.PurgeUsersIdleFor = TimeSpan.FromDays(30);
        });

        await host.Provider.LoadBotSettingsAsync();

        var stored = await host.Settings.GetAsync(TestHost.BotId);
        Assert.Equal(TestHost.BotId, stored!.ID);
        Assert.Equal(TimeSpan.FromMinutes(10), stored.DialogTimeout);
        Assert.Equal(TimeSpan.FromDays(30), stored.PurgeUsersIdleFor);
    }

    [Fact]
    public async Task ALaterStartTakesTheStoredValuesOverTheOptions()
    {
        var host = new TestHost(options => options.DialogTimeout = TimeSpan.FromMinutes(10));
        await host.Settings.SaveAsync(new BotSettings { ID = TestHost.BotId, DialogTimeout = TimeSpan.FromMinutes(2) });

        await host.Provider.LoadBotSettingsAsync();

        var options = host.Get<BotOptions>();
        Assert.Equal(TimeSpan.FromMinutes(2), options.DialogTimeout);
        // The stored record replaces the options whole, so PurgeUsersIdleFor, which was unset in
        // that record, ends up null as well.
        Assert.Null(options.PurgeUsersIdleFor);
    }
}
