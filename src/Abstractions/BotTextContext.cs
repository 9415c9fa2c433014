using Bot.Library.Models;

namespace Bot.Library.Abstractions;

/// <summary>
/// What a caller tells the text provider about one reply: the
/// conversation's language, as captured from the user's Telegram
/// profile.
/// </summary>
public sealed record BotTextContext
{
    /// <summary>
    /// The conversation's language code, e.g. "en" or "pt-BR".
    /// Named for the Telegram field it comes from.
    /// </summary>
    public string? LanguageCode { get; init; }

    /// <summary>
    /// Builds the context a user's own profile implies. LanguageCode
    /// comes off the user object as-is; a blank code becomes null.
    /// </summary>
    public static BotTextContext For(UserInfo? user) => new()
    {
        LanguageCode = string.IsNullOrWhiteSpace(user?.LanguageCode)
            ? null
            : user.LanguageCode
    };
}
