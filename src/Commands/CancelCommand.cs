/*
 * Handles a cancel request: it replies that nothing is active when the conversation has no current
 * dialog, and otherwise removes that dialog and confirms by name.
 */
using Bot.Library.Abstractions;
using Bot.Library.Models;

namespace Bot.Library.Commands;

public class CancelCommand : Command
{
    public override async Task<string> Execute(UserInfo userInfo, ConversationState conversation, string text,
        CancellationToken cancellationToken = default)
    {
        var context = BotTextContext.For(userInfo);

        if (conversation.ActualDialog == null)
        {
            return Text.NothingToCancel(context, userInfo.FirstName);
        }

        // The name is read before RemoveDialog runs, so the reply does not depend on what removal
        // leaves in ActualDialog.
        var dialogName = conversation.ActualDialog.Name;
        await conversation.RemoveDialog();

        return Text.DialogCancelled(context, userInfo.FirstName, dialogName);
    }
}
