namespace Bot.Library.Abstractions;

/// <summary>
/// The handful of messages a base dialog says on its own, as opposed
/// to one a consuming dialog overrides — a user coming back to a
/// conversation the bot has no record of, a dialog with no branch for
/// a callback query, a fault, and the two replies the admin dialog
/// gives when an operator has nothing to cancel or just did.
/// </summary>
public interface IBotTextProvider
{
    /// <summary>A user came back after this bot's active-dialog entry
    /// was already gone, so their next message found no dialog to
    /// route to.</summary>
    string StaleDialogReset(BotTextContext context);

    /// <summary>A fault occurred; <paramref name="referenceCode"/>
    /// identifies it.</summary>
    string Fault(BotTextContext context, string referenceCode);

    /// <summary>A user the operator has blocked reached this bot.</summary>
    string NotAllowed(BotTextContext context);

    /// <summary>The reply to a user ending their conversation.</summary>
    string ConversationEnded(BotTextContext context);

    /// <summary>A dialog with no handling for a callback query;
    /// <paramref name="dialogName"/> is the dialog's own name.</summary>
    string CallbackNotSupported(BotTextContext context, string dialogName);

    /// <summary>The reply when the chat has nothing in progress to
    /// cancel; <paramref name="firstName"/> is the operator's first
    /// name.</summary>
    string NothingToCancel(BotTextContext context, string firstName);

    /// <summary><paramref name="firstName"/> is the operator's first
    /// name, <paramref name="dialogName"/> the cancelled dialog's
    /// name.</summary>
    string DialogCancelled(BotTextContext context, string firstName, string dialogName);

    /// <summary>Debug mode's context block: who sent this and the
    /// conversation it belongs to.</summary>
    string Debug(BotTextContext context, string firstName, string userId, string conversationId);
}
