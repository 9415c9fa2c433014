/*
 * Holds the user and the message for one turn; Dialog creates one per incoming message and passes
 * it to every step that runs in that turn.
 */
using Bot.Library.Models;
using Telegram.Bot.Types;

namespace Bot.Library.Dialogs;

public class TurnData
{
    public UserInfo UserInfo { get; }
    public Message Message { get; }

    public TurnData(UserInfo userInfo, Message message)
    {
        UserInfo = userInfo;
        Message = message;
    }
}
