using Bot.Library.Abstractions;
using Bot.Library.Infrastructure;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bot.Library;

/// <summary>The full set of services a controller needs, handed over as one single parameter.</summary>
public class BotDependencies
{
    /// <summary>
    /// Text and LoggerFactory are optional, falling back to the library's default text and a logger
    /// that discards everything.
    /// </summary>
    public BotDependencies(BotOptions options, IBotMessenger messenger, IBotUserStore users, IConversationStore conversations, IDialogFactory dialogs, ChatLockProvider locks, ILoggerFactory? loggerFactory = null, IBotTextProvider? text = null)
    {
        Options = options;
        Messenger = messenger;
        Users = users;
        Conversations = conversations;
        Dialogs = dialogs;
        Locks = locks;
        Text = text ?? new DefaultBotTextProvider();
        LoggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
    }

    public BotOptions Options { get; }
    public IBotMessenger Messenger { get; }
    public IBotUserStore Users { get; }
    public IConversationStore Conversations { get; }
    public IDialogFactory Dialogs { get; }
    public ChatLockProvider Locks { get; }
    /// <summary>User-facing text: dialog strings, button labels, refusals. The library default
    /// unless the host registered its own provider.</summary>
    public IBotTextProvider Text { get; }
    /// <summary>
    /// Never null: when none was given, the null logger factory stands in.
    /// </summary>
    public ILoggerFactory LoggerFactory { get; }
}
