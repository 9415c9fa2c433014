using Bot.Library.Abstractions;
using Bot.Library.Exceptions;
using Microsoft.Extensions.Logging;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library;

/// <summary>
/// What the user reading a chat hears when a dialog or a handler tears itself down: the refusal and
/// teardown the two exception types exist for, the reference code and the host's verbose setting
/// otherwise.
/// </summary>
/// <remarks>
/// One place for the rule, so a dialog of the root bot and a dialog of a domain bot talk about
/// failure in the same terms.
/// </remarks>
internal static class FailureReporter
{
    /// <summary>Logs one failure and tells its chat about it, best effort.</summary>
    internal static async Task ReportAsync(Exception cause, ILogger logger, IBotMessenger bot, IBotTextProvider text, BotTextContext textContext, long chatId, string context, bool verboseErrors, CancellationToken cancellationToken = default)
    {
        // The message is composed and the failure logged before sending, so the log entry exists
        // even when the send fails.
        var message = logAndCompose(cause, logger, text, textContext, chatId, context, verboseErrors);
        await tellAsync(bot, chatId, message, logger, context, cancellationToken);
    }

    private static string logAndCompose(Exception cause, ILogger logger, IBotTextProvider text, BotTextContext textContext, long chatId, string context, bool verboseErrors)
    {
        switch (cause)
        {
            /* A dialog quits the way it likes, with whatever it wants shown. Not an error. */
            case DialogExecutionException quit:
                logger.LogInformation(quit, "{Context} refused for chat {ChatId}: {Reason}", context, chatId, quit.Message);
                // The exception's own message goes to the chat verbatim, whatever VerboseErrors
                // says.
                return quit.Message;

            /* An authorization refusal: refused, not faulted — and its detail stays out of the chat. */
            case BotSecurityException denied:
                logger.LogWarning(denied, "{Context} refused on authorization for chat {ChatId}", context, chatId);
                // The exception's message never reaches the chat; only the provider's generic
                // refusal does.
                return text.NotAllowed(textContext);

            default:
                // Eight hex characters from a new GUID, e.g. "3f9a0c1b"; the same code goes into
                // the log and the reply, so a user's report can be matched to the entry.
                var reference = newReferenceCode();
                logger.LogError(cause, "{Context} failed for chat {ChatId}, reference {Reference}", context, chatId, reference);
                // With VerboseErrors on, the exception's type and message go to the chat, followed
                // by the reference.
                return verboseErrors ? $"{cause.GetType().Name}: {cause.Message} [{reference}]" : text.Fault(textContext, reference);
        }
    }

    private static async Task tellAsync(IBotMessenger bot, long chatId, string text, ILogger logger, string context, CancellationToken cancellationToken)
    {
        try
        {
            await bot.SendMessage(chatId, text, ParseMode.None, new ReplyKeyboardRemove(), cancellationToken);
        }
        catch (Exception ex)
        {
            /* The failure is already logged above; there is nothing left to do about this one. */
            logger.LogWarning(ex, "Could not tell chat {ChatId} that {Context} failed", chatId, context);
        }
    }

    private static string newReferenceCode()
        => Guid.NewGuid().ToString("N")[..8];
}
