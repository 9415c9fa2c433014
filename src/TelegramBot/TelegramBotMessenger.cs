/*
 * Adapts the messenger abstraction to ITelegramBotClient. Each send or edit is forwarded
 * unchanged, and the client's task is returned without awaiting it, so failures surface at the
 * caller's await.
 */
using Bot.Library.Abstractions;
using Telegram.Bot;
using Telegram.Bot.Requests;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library.TelegramBot;

public class TelegramBotMessenger : IBotMessenger
{
    private readonly ITelegramBotClient _client;

    public TelegramBotMessenger(ITelegramBotClient client)
    {
        _client = client;
    }

    public Task<Message> SendMessage(ChatId chatId, string text, ParseMode parseMode = ParseMode.None,
        ReplyMarkup? replyMarkup = null, CancellationToken cancellationToken = default)
    {
        return _client.SendMessage(chatId, text, parseMode, replyMarkup: replyMarkup, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Takes only an inline keyboard, because Telegram allows a text edit to carry an inline
    /// keyboard but not a reply keyboard.
    /// </summary>
    public Task<Message> EditMessageText(ChatId chatId, int messageId, string text,
        ParseMode parseMode = ParseMode.None, InlineKeyboardMarkup? replyMarkup = null,
        CancellationToken cancellationToken = default)
    {
        return _client.EditMessageText(chatId, messageId, text, parseMode, replyMarkup: replyMarkup,
            cancellationToken: cancellationToken);
    }
}
