/*
 * Step that builds a message text from the turn, sends it and finishes the dialog.
 */
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library.Dialogs.Steps;

public class MessageOnlyStep : Step
{
    private readonly Func<TurnData, Task<string>> _action;
    private readonly ParseMode _parseMode;

    public MessageOnlyStep(string name, Func<TurnData, Task<string>> action, ParseMode parseMode = ParseMode.Html) :
        base(name)
    {
        _action = action;
        _parseMode = parseMode;
    }

    /// <summary>
    /// It never prompts, so it must be reached by processing, either as the current step when a
    /// message arrives or through a skip-to-process jump.
    /// </summary>
    public override Task<IStepResult> Prompt(TurnData turnData)
    {
        throw new NotSupportedException();
    }

    public override async Task<IStepResult> Process(TurnData turnData)
    {
        var messageText = await _action(turnData);
        // The reply keyboard is removed along with the message.
        await Bot.SendMessage(turnData.Message.Chat.Id, messageText, _parseMode, new ReplyKeyboardRemove());
        // Returns the finalizing result, so the dialog's finalizer runs.
        return FinalizeDialog;
    }
}
