/*
 * Replies with the user's first name, user id and conversation id, worded by the text provider's
 * Debug method; it changes no state.
 */
using Bot.Library.Abstractions;
using Bot.Library.Models;

namespace Bot.Library.Commands;

public class DebugCommand : Command
{
    public override Task<string> Execute(UserInfo userInfo, ConversationState conversation, string text,
        CancellationToken cancellationToken = default)
    {
        var debugText = Text.Debug(
            BotTextContext.For(userInfo),
            userInfo.FirstName,
            userInfo.ID,
            conversation.ID);

        return Task.FromResult(debugText);
    }
}
