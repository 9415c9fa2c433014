/*
 * Supplies every user-facing string the commands, dialogs and steps send, one virtual method per
 * situation, so a subclass can reword any single message and keep the rest. Values are inserted
 * with the invariant culture, so the output does not depend on the server's locale. The context
 * argument goes unused here but reaches any override. For example, DialogCancelled with dialog
 * name "Signup" yields "Ok, <first name> — Signup cancelled.", and Debug separates its three lines
 * with CR LF.
 */
using System.Globalization;

namespace Bot.Library.Abstractions;

public class DefaultBotTextProvider : IBotTextProvider
{
    public virtual string StaleDialogReset(BotTextContext context)
        => "That took a while, so I have started over. Just tell me again what you need.";

    public virtual string Fault(BotTextContext context, string referenceCode)
        => string.Format(CultureInfo.InvariantCulture,
            "Something went wrong. If you report this, quote: {0}", referenceCode);

    public virtual string NotAllowed(BotTextContext context)
        => "You are not allowed to do that.";

    public virtual string ConversationEnded(BotTextContext context)
        => "Conversation ended";

    public virtual string CallbackNotSupported(BotTextContext context, string dialogName)
        => string.Format(CultureInfo.InvariantCulture, "I don't like callbacks in the {0} dialog!", dialogName);

    public virtual string NothingToCancel(BotTextContext context, string firstName)
        => string.Format(CultureInfo.InvariantCulture,
            "Nothing to cancel, {0} — we are not in the middle of anything.", firstName);

    public virtual string DialogCancelled(BotTextContext context, string firstName, string dialogName)
        => string.Format(CultureInfo.InvariantCulture, "Ok, {0} — {1} cancelled.", firstName, dialogName);

    public virtual string Debug(BotTextContext context, string firstName, string userId, string conversationId)
        => string.Format(CultureInfo.InvariantCulture,
            "Hi, {0}\r\nYour id is {1}\r\nConversation id is {2}", firstName, userId, conversationId);
}
