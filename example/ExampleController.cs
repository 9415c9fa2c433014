/*
 * Routes chats for the example host: /cancel and /debug run as commands, a message whose first
 * word is hi or hello starts the greeting dialog, and any other message gets a one-line usage
 * hint.
 */
using Bot.Library.Commands;
using Bot.Library.Dialogs;
using Bot.Library.Models;
using Telegram.Bot.Types;

namespace Bot.Library.Example;

/// <summary>The host's own controller: its commands, what starts a dialog and the fallback.</summary>
public class ExampleController : BotController
{
    public ExampleController(BotDependencies deps) : base(deps)
    {
        Commands.Add("cancel", new CancelCommand());
        Commands.Add("debug", new DebugCommand());
    }

    /// <summary>
    /// The returned key must match the one the dialog is registered under in Program.cs; null means
    /// no dialog starts.
    /// </summary>
    public override Task<string?> FindDialogKeyAsync(Message message, UserInfo userInfo)
        => Task.FromResult(Dialog.TrySimpleText(message, ["hi", "hello"]) ? "greeting" : null);

    public override Task FallBack(Message message)
        => Bot.SendMessage(message.Chat.Id, "Say hello to start, /debug to see who you are, /cancel to stop.");
}
