using Bot.Library.Abstractions;
using Bot.Library.Commands;
using Bot.Library.Dialogs;
using Bot.Library.Exceptions;
using Bot.Library.Infrastructure;
using Bot.Library.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library;

/// <summary>
/// Base for a concrete bot: serialises each chat's updates, loads the user and conversation, routes
/// to commands, dialogs or the fallbacks, and saves once per turn.
/// </summary>
public abstract class BotController
{
    private readonly BotDependencies _deps;

    /* Logging */
    protected ILogger L { get; }

    /// <summary>The name this bot was configured with.</summary>
    public string BotName => _deps.Options.BotName;

    /// <summary>The identifier this bot runs under, scoping every row it owns. Required, since one
    /// database holds several bots.</summary>
    public string BotId => _deps.Options.BotId;

    protected IBotMessenger Bot => _deps.Messenger;
    protected Dictionary<string, Command> Commands { get; }

    protected BotController(BotDependencies deps)
    {
        _deps = deps;
        L = _deps.LoggerFactory.CreateLogger(typeof(BotController));
        // Lookups ignore case, so "/Start" and "/start" find the same command.
        Commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Entry point for a single Telegram update.</summary>
    public async Task ProcessAsync(Update update, CancellationToken cancellationToken = default)
    {
        // Only messages and callback queries are handled; every other update type is logged and
        // dropped.
        switch (update)
        {
            case { Message: { } message }: await handleMessageAsync(message, cancellationToken); break;
            case { CallbackQuery: { } query }: await handleCallbackAsync(query, cancellationToken); break;
            default: L.LogTrace("Ignoring update {UpdateId} of type {UpdateType}", update.Id, update.Type); break;
        }
    }

    private async Task handleMessageAsync(Message message, CancellationToken cancellationToken)
    {
        // The user record is keyed by the sender's ID, so a message without one cannot be tied to
        // a user.
        if (message.From is null)
        {
            L.LogTrace("Ignoring message {MessageId} with no sender", message.MessageId);
            return;
        }

        var chatId = message.Chat.Id;

        // One turn at a time per user, whose conversation it is in any chat: loading, dialog
        // processing and saving all run under the lock, so two updates cannot interleave its state.
        using (await _deps.Locks.AcquireAsync(message.From.Id, cancellationToken))
        {
            /* Hoisted so the outer finally can persist the turn even when loading the
               conversation itself is what throws. */
            UserInfo? userInfo = null;
            ConversationState? conversation = null;

            try
            {
                /* 1. Load or create the user */
                userInfo = await loadUserAsync(message.From, cancellationToken);

                /* A blocked caller gets nothing back: the update is ignored outright, before a
                   conversation is loaded or a dialog is resumed. */
                if (isBlocked(userInfo))
                    return;

                /* 2. Load or create the conversation */
                conversation = await loadConversationAsync(userInfo, chatId, cancellationToken);

                /* 3. Slash commands bypass the dialog stack */
                if (await commandHandledAsync(message, userInfo, conversation, cancellationToken))
                    return;

                /* 4. Try to start a new dialog from the message */
                if (!conversation.HasActualDialog)
                {
                    // Only asked when no dialog is in progress, so an ongoing dialog takes the
                    // message ahead of any new one.
                    var dialogKey = await FindDialogKeyAsync(message, userInfo);
                    if (dialogKey is not null)
                    {
                        await conversation.SetDialog(_deps.Dialogs.Create(dialogKey));
                    }
                }

                /* 5. Process with Dialog or fail back */
                if (conversation.ActualDialog is not null)
                {
                    await conversation.ActualDialog.Process(message, userInfo);
                    await endTurnAsync(conversation);
                }
                else
                {
                    // Reached both when no dialog key was found and when none is in progress.
                    await FallBack(message);
                }
            }
            catch (Exception ex)
            {
                /* Clean up and notify on failure before the lock is released */
                await abandonDialogAsync(conversation);
                // The chat is told while still holding the lock, before the next update from this
                // user can start.
                await reportFailureAsync(chatId, ex, userInfo, cancellationToken);
            }
            finally
            {
                // Runs after the catch too, so a dialog removed by the cleanup is saved in its
                // removed state.
                await saveTurnAsync(conversation, userInfo, cancellationToken);
            }
        }
    }

    private async Task handleCallbackAsync(CallbackQuery query, CancellationToken cancellationToken)
    {
        // The chat ID comes from the message the callback is attached to; without one there is no
        // chat to reply to.
        if (query.Message is null)
        {
            L.LogTrace("Ignoring callback {CallbackId} with no message", query.Id);
            return;
        }

        var chatId = query.Message.Chat.Id;

        using (await _deps.Locks.AcquireAsync(query.From.Id, cancellationToken))
        {
            /* Hoisted so the outer finally can persist the turn even when loading the
               conversation itself is what throws. */
            UserInfo? userInfo = null;
            ConversationState? conversation = null;

            try
            {
                userInfo = await loadUserAsync(query.From, cancellationToken);

                /* A blocked caller gets nothing back: the callback is ignored outright. */
                if (isBlocked(userInfo))
                    return;

                conversation = await loadConversationAsync(userInfo, chatId, cancellationToken);

                // GenericCallback only runs when no dialog is in progress; a dialog in progress
                // takes the callback instead.
                if (!conversation.HasActualDialog)
                    await GenericCallback(query);

                /* A missing dialog has nothing to consume the callback. */
                if (conversation.ActualDialog is not null)
                {
                    await conversation.ActualDialog.Process(query, userInfo);
                    await endTurnAsync(conversation);
                }
            }
            catch (Exception ex)
            {
                await abandonDialogAsync(conversation);
                await reportFailureAsync(chatId, ex, userInfo, cancellationToken);
            }
            finally
            {
                await saveTurnAsync(conversation, userInfo, cancellationToken);
            }
        }
    }

    /// <summary>True when the caller has been blocked; the update is dropped without a reply.</summary>
    private bool isBlocked(UserInfo userInfo)
    {
        if (!userInfo.Blocked)
            return false;

        L.LogDebug("Ignoring update from blocked user {UserId} ({FirstName})", userInfo.ID, userInfo.FirstName);
        return true;
    }

    /// <summary>Removes the dialog a failed update left in flight, so its user retries from a clean
    /// floor. Best effort: whatever the removal throws is logged and the dialog is cleared in memory
    /// instead.</summary>
    private async Task abandonDialogAsync(ConversationState? conversation)
    {
        if (conversation is null || !conversation.HasActualDialog)
            return;

        try
        {
            // RemoveDialog is awaited and may throw; ForceClearDialog is the synchronous fallback.
            await conversation.RemoveDialog();
        }
        catch (Exception ex)
        {
            L.LogWarning(ex, "Could not clean up the failed dialog on conversation {ConversationId}", conversation.ID);
            conversation.ForceClearDialog();
        }
    }

    /// <summary>Logs a handler failure and tells the chat about it. The giving-away of detail lives in
    /// <see cref="FailureReporter"/>, so a root and a domain talk about failure in the same terms.</summary>
    private Task reportFailureAsync(long chatId, Exception cause, UserInfo? userInfo, CancellationToken cancellationToken)
        => FailureReporter.ReportAsync(cause, L, Bot, _deps.Text, BotTextContext.For(userInfo), chatId, "Turn", _deps.Options.VerboseErrors, cancellationToken);

    /// <summary>Ends a turn whose dialog ran: a dialog still waiting for input is persisted, so the
    /// next update can take it on; any other is removed.</summary>
    private static async Task endTurnAsync(ConversationState conversation)
    {
        // Only a dialog in the Waiting state survives the turn; a finished, failed or missing one
        // is removed.
        if (conversation.ActualDialog?.State is DialogState.Waiting)
            conversation.PersistDialog();
        else
            await conversation.RemoveDialog();
    }

    /// <summary>The single save point. Runs on every path out of a turn, including the command and
    /// blocked shortcuts, and writes the conversation and the user only when they are dirty.</summary>
    private async Task saveTurnAsync(ConversationState? conversation, UserInfo? userInfo, CancellationToken cancellationToken)
    {
        try
        {
            if (conversation?.IsDirty == true)
            {
                L.LogTrace("Saving dirty conversation {ConversationId} for bot {BotId}", conversation.ID, conversation.BotId);
                await _deps.Conversations.UpdateAsync(conversation, cancellationToken);
                // Marked clean only after a successful write, so a failed write leaves the object
                // dirty.
                conversation.MakeClean();
            }
            if (userInfo?.IsDirty == true)
            {
                L.LogTrace("Saving dirty user {UserId} ({FirstName})", userInfo.ID, userInfo.FirstName);
                await _deps.Users.UpdateAsync(userInfo, cancellationToken);
                userInfo.MakeClean();
            }
        }
        catch (Exception ex)
        {
            // A save failure is logged and swallowed: this runs in finally, and throwing here
            // would hide the turn's own outcome.
            L.LogError(ex, "Failed to persist turn state");
        }
    }

    /* Commands
       Returns true when the message was a registered slash command that we handled.
       False means the message wasn't a registered command and should flow through
       the normal dialog stack. */
    private async Task<bool> commandHandledAsync(Message message, UserInfo userInfo, ConversationState conversation, CancellationToken cancellationToken)
    {
        // Only text messages can be commands; a captioned photo starting with "/" goes to the
        // dialogs.
        if (message.Type is not MessageType.Text)
            return false;

        var raw = message.Text?.Trim() ?? "";

        if (!raw.StartsWith('/'))
            return false;

        /* Extract just the command name: strip the leading "/", then cut any
           @botname suffix and everything after it. */
        var commandName = parseCommandName(raw);

        if (!Commands.TryGetValue(commandName, out var command))
            return false;   /* Unknown or unregistered command — let dialogs handle it */

        /* Commands answer through the same text table the dialogs do. */
        command.Text = _deps.Text;

        /* The command receives the whole lowercased text, arguments included */
        var text = await command.Execute(userInfo, conversation, raw.ToLowerInvariant(), cancellationToken);

        // Any reply keyboard a dialog left up is removed with the command's answer.
        await Bot.SendMessage(
            message.Chat.Id, text, command.ParseMode,
            new ReplyKeyboardRemove(), cancellationToken);

        return true;
    }

    private static string parseCommandName(string text)
    {
        /* "/start@mybot arg" -> "start" */
        var token = text[1..].Split([' ', '\n', '\t'])[0];  // e.g. "start@mybot"
        // Without an "@", the whole token is the name; "/help" gives "help".
        var at = token.IndexOf('@');
        return at >= 0 ? token[..at] : token;
    }

    /* Finds the dialog to start for a message when the conversation has no dialog in progress.
       Called after the commands have been dealt with; null means no dialog, and the message
       then goes to FallBack. */
    public abstract Task<string?> FindDialogKeyAsync(Message message, UserInfo userInfo);

    public abstract Task FallBack(Message message);

    /* Load helpers
       BotId is sourced from the engine options and UserId taken from the update. */
    private async Task<UserInfo> loadUserAsync(User user, CancellationToken cancellationToken)
    {
        // The numeric platform ID in decimal text form is the user's key in the store.
        var userId = user.Id.ToString();
        var userInfo = await _deps.Users.GetAsync(userId, cancellationToken);

        if (userInfo is null)
        {
            /* Fresh user: insert with defaults. */
            userInfo = await _deps.Users.InsertAsync(new UserInfo
            {
                ID = userId,
                FirstName = user.FirstName,
                LastModifiedByBot = BotName,
                LastName = user.LastName ?? "",
                Email = "",
                Blocked = false,
                UserName = user.Username ?? "",
                LanguageCode = user.LanguageCode ?? "",
            }, cancellationToken);
        }
        else
        {
            /* Known user: refresh the profile from the update. */
            userInfo.FirstName = user.FirstName;
            // Missing optional profile fields are stored as empty strings, never null, matching
            // the insert.
            userInfo.LastName = user.LastName ?? "";
            userInfo.UserName = user.Username ?? "";
            userInfo.LanguageCode = user.LanguageCode ?? "";
        }

        return userInfo;
    }

    private async Task<ConversationState> loadConversationAsync(UserInfo userInfo, long chatId, CancellationToken cancellationToken)
    {
        /* BotId from engine options; UserId and ChatId injected from the update. */
        var conversation = await _deps.Conversations.GetAsync(BotId, userInfo.ID, cancellationToken);

        if (conversation is null)
        {
            conversation = new ConversationState
            {
                UserId = userInfo.ID,
                BotId = BotId,
                ChatId = chatId,
            };
            // A new conversation has no dialog to resume, so it is returned without the resume
            // step.
            return await _deps.Conversations.InsertAsync(conversation, cancellationToken);
        }

        /* Refresh the chat from the update. */
        conversation.ChatId = chatId;

        await resumeDialogAsync(conversation, userInfo, chatId, cancellationToken);

        return conversation;
    }

    /* Rebuild an unfinished dialog left over from an earlier turn. A dialog untouched beyond
       DialogTimeout, measured from LastModified, is discarded instead and the chat is told so. */
    private async Task resumeDialogAsync(ConversationState conversation, UserInfo userInfo, long chatId, CancellationToken cancellationToken)
    {
        if (!conversation.ShouldLoadActualDialog)
            return;

        // Staleness is checked before the dialog is rebuilt, so an expired dialog is never
        // instantiated.
        if (hasGoneStale(conversation))
        {
            L.LogInformation("Dialog {DialogKey} on conversation {ConversationId} was last touched {LastModified:u}, beyond the {DialogTimeout} timeout; starting over",
                conversation.DialogKey, conversation.ID, conversation.LastModified, _deps.Options.DialogTimeout);

            await conversation.RemoveDialog();
            // The reset notice cannot fail the turn; a send failure is only logged.
            await tryNotifyAsync(chatId, _deps.Text.StaleDialogReset(BotTextContext.For(userInfo)), cancellationToken);
            return;
        }

        try
        {
            // A dialog key that no longer resolves, or a dialog that fails to rebuild, resets the
            // conversation rather than failing the update.
            await conversation.SetDialog(_deps.Dialogs.Create(conversation.DialogKey!));
            conversation.InstantiateDialog();
        }
        catch (Exception ex)
        {
            L.LogWarning(ex, "Could not resume dialog {DialogKey} for conversation {ConversationId}; resetting it",
                conversation.DialogKey, conversation.ID);
            await conversation.RemoveDialog();
        }
    }

    /// <summary>True when a <c>DialogTimeout</c> is configured and the conversation was last modified
    /// longer ago than it.</summary>
    private bool hasGoneStale(ConversationState conversation)
        => _deps.Options.DialogTimeout is { } timeout && (DateTime.UtcNow - conversation.LastModified) > timeout;

    /// <summary>Sends a note to the chat, logging and swallowing any failure.</summary>
    private async Task tryNotifyAsync(long chatId, string text, CancellationToken cancellationToken)
    {
        try
        {
            await Bot.SendMessage(chatId, text, ParseMode.None, new ReplyKeyboardRemove(), cancellationToken);
        }
        catch (Exception ex)
        {
            L.LogWarning(ex, "Could not send a notification to chat {ChatId}", chatId);
        }
    }

    /* protected virtual stubs — override in a concrete subclass */
    protected virtual Task GenericCallback(CallbackQuery query) => Task.CompletedTask;

    /// <summary>
    /// Not called by the library itself; subclasses may call or override it.
    /// </summary>
    protected virtual void LogMessage(Message message)
    {
        L.LogTrace("Unhandled message from {FirstName}: {Text} [{MessageType}]",
            message.Chat.FirstName, message.Text, message.Type);
        L.LogTrace("  chat {ChatId} {Username}", message.Chat.Id, message.Chat.Username);
        L.LogTrace("  signature {Signature}", message.AuthorSignature);
        L.LogTrace("  message {MessageId}", message.MessageId);
        L.LogTrace("  from {FromUsername}", message.From?.Username);
        L.LogTrace("  from id {FromId}", message.From?.Id);
    }
}
