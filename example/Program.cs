/*
 * Runs the example bot as a console chat. The real Telegram client sends its requests to the
 * in-process TelegramBotApiStub. The library is registered over in-memory stores. Each line typed
 * is wrapped as a private-chat text message from one fixed user and dispatched, and the bot's
 * replies are printed by the stub's Writer.
 */
using Bot.Library;
using Bot.Library.Abstractions;
using Bot.Library.Example;
using Bot.Library.Infrastructure;
using Bot.Library.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;

// Telegram's server is the stand-in in stubs/, so every reply is printed to the console.
var telegram = new TelegramBotApiStub { Writer = Console.Out };
var client = new TelegramBotClient("123456:example-token", new HttpClient(telegram));

var services = new ServiceCollection();
services.AddLogging(logging => logging.AddConsole());
services.AddSingleton<IBotUserStore, InMemoryUserStore>();
services.AddSingleton<IConversationStore, InMemoryConversationStore>();
services.AddSingleton<IBotSettingsStore, InMemorySettingsStore>();
services.AddBotEngine(client, options =>
{
    options.BotId = "example-bot";
    options.BotName = "ExampleBot";
    options.DialogTimeout = TimeSpan.FromMinutes(5);
}, dialogs => dialogs.Add<GreetingDialog>("greeting"));
services.AddScoped<ExampleController>();
services.AddSingleton<IBotUpdateDispatcher, BotUpdateDispatcher<ExampleController>>();

await using var provider = services.BuildServiceProvider();
await provider.LoadBotSettingsAsync();
var dispatcher = provider.GetRequiredService<IBotUpdateDispatcher>();

var user = new User { Id = 1001, FirstName = "Ann", LanguageCode = "en" };
// The chat id equals the user id, as Telegram uses for private chats.
var chat = new Chat { Id = 1001, Type = ChatType.Private, FirstName = "Ann" };
var updateId = 0;

while (true)
{
    Console.Write("you> ");
    var line = Console.ReadLine();
    // ReadLine gives null at the end of input, which ends the loop.
    if (line is null)
        break;

    // Incremented first, so update and message ids start at 1 and each line gets its own id.
    updateId++;
    await dispatcher.DispatchAsync(new Update
    {
        Id = updateId,
        Message = new Message { Id = updateId, Date = DateTime.UtcNow, From = user, Chat = chat, Text = line },
    });
}
