/*
 * Wires the library for tests as a host would, over the in-memory stores and the Telegram API
 * stub, and exposes those stores so tests can inspect them. SendAsync and PressAsync build updates
 * and pass them to the dispatcher. TestController starts a dialog from "start KEY" and echoes
 * everything else. StepsDialog is the one dialog registered under "steps". Its name step reacts to
 * special words that cancel, jump, throw or finish early, so tests can reach each outcome.
 */
using Bot.Library.Abstractions;
using Bot.Library.Commands;
using Bot.Library.Dialogs;
using Bot.Library.Dialogs.Steps;
using Bot.Library.Exceptions;
using Bot.Library.Infrastructure;
using Bot.Library.Models;
using Bot.Library.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library.Tests;

/// <summary>The library wired as the README tells a host to, over the stand-ins in stubs/.</summary>
internal sealed class TestHost
{
    public const string BotId = "test-bot";
    /// <summary>
    /// Used as both user id and default chat id, as in a private chat.
    /// </summary>
    public const long UserId = 7;

    public TelegramBotApiStub Telegram { get; } = new();
    public InMemoryUserStore Users { get; } = new();
    public InMemoryConversationStore Conversations { get; } = new();
    public InMemorySettingsStore Settings { get; } = new();
    public ServiceProvider Provider { get; }

    public TestHost(Action<BotOptions>? configure = null, Action<IServiceCollection>? before = null)
    {
        var services = new ServiceCollection();
        // Runs before the defaults, so a test can register its own services. Only the conversation
        // store uses TryAdd and so gives way to one registered here. The user and settings stores
        // are added after it and win when resolved singly.
        before?.Invoke(services);
        services.AddSingleton<IBotUserStore>(Users);
        services.TryAddSingleton<IConversationStore>(Conversations);
        services.AddSingleton<IBotSettingsStore>(Settings);
        services.AddBotEngine(new TelegramBotClient("123456:test-token", new HttpClient(Telegram)), options =>
        {
            options.BotId = BotId;
            options.BotName = "TestBot";
            configure?.Invoke(options);
        }, dialogs => dialogs.Add<StepsDialog>("steps"));
        services.AddScoped<TestController>();
        services.AddSingleton<IBotUpdateDispatcher, BotUpdateDispatcher<TestController>>();
        Provider = services.BuildServiceProvider();
    }

    /// <summary>
    /// Each call opens a new scope, so scoped services are not shared between two calls.
    /// </summary>
    public T Get<T>() where T : notnull => Provider.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Text of the last message the bot sent, or null if it has sent none.
    /// </summary>
    public string? LastReply => Telegram.Messages.LastOrDefault()?.Text;

    /// <summary>
    /// Conversations are keyed by bot id and the user id as a string.
    /// </summary>
    public Task<ConversationState?> ConversationAsync(long userId = UserId)
        => Conversations.GetAsync(BotId, userId.ToString());

    /// <summary>
    /// The chat id defaults to the user id, and the username is "ann_" followed by the id, so
    /// different users stay distinct.
    /// </summary>
    public Task SendAsync(string text, long userId = UserId, string firstName = "Ann", long? chatId = null)
        => Get<IBotUpdateDispatcher>().DispatchAsync(new Update
        {
            Message = new Message
            {
                Date = DateTime.UtcNow,
                From = new User { Id = userId, FirstName = firstName, Username = "ann_" + userId, LanguageCode = "en" },
                Chat = new Chat { Id = chatId ?? userId, Type = ChatType.Private },
                Text = text,
            },
        });

    /// <summary>
    /// Sends a button press with the given callback data from UserId. Its message carries only the
    /// chat.
    /// </summary>
    public Task PressAsync(string data)
        => Get<IBotUpdateDispatcher>().DispatchAsync(new Update
        {
            CallbackQuery = new CallbackQuery
            {
                Id = "q1",
                From = new User { Id = UserId, FirstName = "Ann" },
                Message = new Message { Chat = new Chat { Id = UserId, Type = ChatType.Private } },
                Data = data,
            },
        });
}

/// <summary>"start KEY" starts the dialog registered under KEY; anything else falls back.</summary>
internal sealed class TestController : BotController
{
    public TestController(BotDependencies deps) : base(deps)
    {
        Commands.Add("cancel", new CancelCommand());
        Commands.Add("debug", new DebugCommand());
    }

    public override Task<string?> FindDialogKeyAsync(Message message, UserInfo userInfo)
        => Task.FromResult(message.Text!.StartsWith("start ") ? message.Text[6..] : null);

    public override Task FallBack(Message message) => Bot.SendMessage(message.Chat.Id, "fallback: " + message.Text);

    /// <summary>
    /// Echoing the data lets a test see that a press reached the generic callback.
    /// </summary>
    protected override Task GenericCallback(CallbackQuery query) => Bot.SendMessage(query.Message!.Chat.Id, "callback: " + query.Data);
}

public class StepsState
{
    public string? Name { get; set; }
}

/// <summary>Asks a name, then a city, and greets; the name step's answer can also steer it elsewhere.</summary>
internal sealed class StepsDialog : ResumeDialog<StepsState>
{
    public StepsDialog(IBotMessenger bot) : base(bot, "steps")
    {
        // No StateData until the name step needs it, so the first wait is persisted without any.
        AddStep(new MoveOnStep());
        // The three lambdas share one ??= so that whichever runs first creates the state and the
        // others reuse it.
        AddStep(new NameStep(() => StateData ??= new()));
        AddStep(new CityStep(() => StateData ??= new()));
        SetFinalizer(new Greet(() => StateData ??= new()));
    }

    private sealed class NameStep(Func<StepsState> state) : Step<StepsState>("name", state)
    {
        public override async Task<IStepResult> Prompt(TurnData turnData)
        {
            await Bot!.SendMessage(turnData.Message.Chat.Id, "Name?");
            return ChangeTurn;
        }

        /// <summary>
        /// Special texts steer the dialog: "cancel" cancels it. "jump" moves to a step name that is
        /// not registered. The three fail cases throw different exception kinds. "clean" sends an
        /// inline-keyboard message registered with AddClean and finishes without running Greet.
        /// </summary>
        public override async Task<IStepResult> Process(TurnData turnData)
        {
            switch (turnData.Message.Text)
            {
                case "cancel": return CancelDialog;
                case "jump": return MoveToStep("nowhere");
                case "fail-exec": throw new DialogExecutionException("Nope, not today");
                case "fail-security": throw new BotSecurityException("secret detail");
                case "fail-other": throw new InvalidOperationException("boom");
                case "clean":
                    AddClean(await Bot!.SendMessage(turnData.Message.Chat.Id, "Pick one",
                        replyMarkup: new InlineKeyboardMarkup(InlineKeyboardButton.WithCallbackData("A", "a"))));
                    return FinalizeDialogSkipFinalizer;
            }

            // Any other text is taken as the name.
            StateData.Name = turnData.Message.Text;
            return MoveToNextStep;
        }
    }

    private sealed class CityStep(Func<StepsState> state) : Step<StepsState>("city", state)
    {
        public override async Task<IStepResult> Prompt(TurnData turnData)
        {
            await Bot!.SendMessage(turnData.Message.Chat.Id, "City?");
            return ChangeTurn;
        }

        /// <summary>
        /// Any reply ends the dialog, so Greet reads the city from the message that ended it: "Ann"
        /// then "Oslo" gives "Ann from Oslo".
        /// </summary>
        public override Task<IStepResult> Process(TurnData turnData) => Task.FromResult(FinalizeDialog);
    }

    private sealed class Greet(Func<StepsState> state) : Finalizer<StepsState>("greet", state)
    {
        public override Task Process(TurnData turnData)
            => Bot!.SendMessage(turnData.Message.Chat.Id, $"{StateData.Name} from {turnData.Message.Text}");
    }
}
