using System.Diagnostics.CodeAnalysis;
using Bot.Library.Abstractions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library.Extensions;

public static class MessageExtensions
{
    /// <summary>
    /// Returns an empty string rather than null for non-text messages or missing text. Lowering
    /// uses the invariant culture, so results do not depend on the server's locale.
    /// </summary>
    public static string GetText(this Message message, bool lowered = false)
    {
        if (message.Type != MessageType.Text)
        {
            return "";
        }

        string? text;
        if (!lowered)
        {
            text = message.Text?.Trim();
        }
        else
        {
            text = message.Text?.Trim().ToLowerInvariant();
        }

        return text ?? "";
    }

    /// <summary>
    /// Pulls a single transferable file off a message, bot-API-agnostic: returns the
    /// downloadable <see cref="BotAttachment"/> (pass its <see cref="BotAttachment.FileId"/> to
    /// an <see cref="IBotFiles"/>), or <c>false</c> when the message carries no document or
    /// photo. Telegram can bundle several files into one message as a media group; each arrives
    /// as its own message/update sharing a <c>media_group_id</c>, so each call returns the one
    /// file for the message it's given.
    ///
    /// For a photo this picks the largest available size (the last rendition).
    /// </summary>
    public static bool TryGetAttachment(this Message message, [NotNullWhen(true)] out BotAttachment? attachment)
    {
        var document = message.Document;
        if (document is not null)
        {
            // A document takes precedence over a photo when both are present.
            attachment = new BotAttachment(document.FileId, document.FileName, document.MimeType, document.FileSize,
                BotAttachmentKind.Document);
            return true;
        }

        var photos = message.Photo;
        if (photos is { Length: > 0 })
        {
            // Telegram lists photo sizes in ascending order, so the last entry is the largest.
            var largest = photos[^1];
            attachment = new BotAttachment(largest.FileId, null, null, largest.FileSize, BotAttachmentKind.Photo);
            return true;
        }

        attachment = null;
        return false;
    }

    /// <summary>
    /// A ready-made two-button Yes/No reply keyboard. It only builds the keyboard: attach it to the
    /// step's question via its <see cref="Telegram.Bot.Types.ReplyMarkups.ReplyMarkup"/> parameter
    /// (<c>Message(..., replyMarkup: message.YesOrNoReplyMarkup())</c>) so the question prompt and its
    /// Yes/No keyboard go out as one message, and parse the button press back with
    /// <see cref="AsYesOrNoAnswer"/>.
    /// </summary>
    public static ReplyKeyboardMarkup YesOrNoReplyMarkup(this Message message) =>
        new(new KeyboardButton("Yes"), new KeyboardButton("No"));

    /// <summary>
    /// Inputs are compared after trimming and invariant lowercasing. Both lists must stay
    /// lowercase, and "no" is checked before "yes".
    /// </summary>
    private static string[] _no = { "no", "n", "nej", "niks", "nix", "annuller", "cancel" };
    private static string[] _yes = { "y", "yes", "yeah", "j", "ja", "ok", "jep" };

    /// <summary>
    /// Classifies the message as a <see cref="YesOrNo.Yes"/>/<see cref="YesOrNo.No"/>/
    /// <see cref="YesOrNo.Unknown"/> answer, meant to be dropped in as a dialog step's
    /// route. Pair with <see cref="YesOrNoReplyMarkup"/> so the user picks from a button.
    /// </summary>
    public static YesOrNo AsYesOrNoAnswer(this Message message)
    {
        if (message.Type == MessageType.Text)
        {
            var text = message.Text?.Trim().ToLowerInvariant();
            // Null text (a text message without content) matches neither list and yields Unknown.
            if (_no.Contains(text))
            {
                return YesOrNo.No;
            }

            if (_yes.Contains(text))
            {
                return YesOrNo.Yes;
            }
        }

        return YesOrNo.Unknown;
    }
}
