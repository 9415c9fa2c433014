/*
 * Bundles the user's UserInfo with a Telegram CallbackQuery so both are passed around as one
 * read-only value.
 */
using Bot.Library.Models;
using Telegram.Bot.Types;

namespace Bot.Library.Dialogs;

public class CallbackData
{
    public UserInfo UserInfo { get; }
    
    public CallbackQuery Query { get; }

    public CallbackData(UserInfo userInfo, CallbackQuery query)
    {
        UserInfo = userInfo;
        Query = query;
    }
}
