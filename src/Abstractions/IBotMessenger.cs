using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library.Abstractions;

/// <summary>
/// The Telegram methods a dialog or step actually calls, rather than
/// the ITelegramBotClient behind them.
/// </summary>
public interface IBotMessenger
{
    /// <summary>
    /// Sends a new message; parse mode and reply markup are optional.
    /// </summary>
    public Task<Telegram.Bot.Types.Message> SendMessage(
        Telegram.Bot.Types.ChatId chatId,
        string text,
        ParseMode parseMode = ParseMode.None,
        ReplyMarkup? replyMarkup = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Edits an existing message; unlike SendMessage, only an inline keyboard can be attached.
    /// </summary>
    public Task<Telegram.Bot.Types.Message> EditMessageText(
        Telegram.Bot.Types.ChatId chatId,
        int messageId,
        string text,
        ParseMode parseMode = ParseMode.None,
        InlineKeyboardMarkup? replyMarkup = null,
        CancellationToken cancellationToken = default);
}
