/*
 * Base for chat commands: each turns the user, the conversation and the message text into a reply
 * string, and carries the parse mode for that reply.
 */
using Bot.Library.Abstractions;
using Bot.Library.Models;
using Telegram.Bot.Types.Enums;

namespace Bot.Library.Commands;

public abstract class Command
{
    /// <summary>
    /// Without an explicit mode, replies are sent as HTML.
    /// </summary>
    protected Command()
    {
        ParseMode = ParseMode.Html;
    }
    
    protected Command(ParseMode parseMode)
    {
        ParseMode = parseMode;
    }

    public ParseMode ParseMode { get; }
    /// <summary>
    /// Replaceable, so a host can substitute its own wording for the default texts.
    /// </summary>
    public IBotTextProvider Text { get; set; } = new DefaultBotTextProvider();

    public abstract Task<string> Execute(UserInfo userInfo, ConversationState conversation, string text,
        CancellationToken cancellationToken = default);
}
