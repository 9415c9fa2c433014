/*
 * Runs a greeting over several turns: the dialog asks for a name, asks the user to confirm it with
 * a yes/no keyboard, and on yes greets by that name. The name is kept in one GreetingState object
 * held in the dialog's StateData. Each step and the finalizer reaches it through a lambda that
 * reads StateData, so they all see the same object.
 */
using Bot.Library.Abstractions;
using Bot.Library.Dialogs;
using Bot.Library.Dialogs.Steps;
using Bot.Library.Extensions;

namespace Bot.Library.Example;

public class GreetingState
{
    public string? Name { get; set; }
}

/// <summary>Asks for a name, has it confirmed, then greets by it.</summary>
public class GreetingDialog : ResumeDialog<GreetingState>
{
    public GreetingDialog(IBotMessenger bot) : base(bot, "greeting")
    {
        // StateData is set here, before any step runs, so the null-forgiving reads in the lambdas
        // below hold.
        StateData = new();
        AddStep(new MoveOnStep());
        AddStep(new AskName(() => StateData!));
        AddStep(new Confirm(() => StateData!));
        SetFinalizer(new Greet(() => StateData!));
    }

    private class AskName(Func<GreetingState> state) : Step<GreetingState>("name", state)
    {
        public override async Task<IStepResult> Prompt(TurnData turnData)
        {
            await Bot!.SendMessage(turnData.Message.Chat.Id, "What is your name?");
            return ChangeTurn;
        }

        public override Task<IStepResult> Process(TurnData turnData)
        {
            // The raw message text becomes the name; no check is made that it is non-empty.
            StateData.Name = turnData.Message.GetText();
            return Task.FromResult(MoveToNextStep);
        }
    }

    private class Confirm(Func<GreetingState> state) : Step<GreetingState>("confirm", state)
    {
        public override async Task<IStepResult> Prompt(TurnData turnData)
        {
            await Bot!.SendMessage(turnData.Message.Chat.Id, $"Are you {StateData.Name}?",
                replyMarkup: turnData.Message.YesOrNoReplyMarkup());
            return ChangeTurn;
        }

        /// <summary>
        /// Yes finalizes the dialog and No cancels it. Any other reply, such as "maybe" or a photo,
        /// moves back to this same "confirm" step, so the question is asked again.
        /// </summary>
        public override Task<IStepResult> Process(TurnData turnData)
            => Task.FromResult(turnData.Message.AsYesOrNoAnswer() switch
            {
                YesOrNo.Yes => FinalizeDialog,
                YesOrNo.No => CancelDialog,
                _ => MoveToStep("confirm"),
            });
    }

    private class Greet(Func<GreetingState> state) : Finalizer<GreetingState>("greet", state)
    {
        public override Task Process(TurnData turnData)
            => Bot!.SendMessage(turnData.Message.Chat.Id, $"Nice to meet you, {StateData.Name}!");
    }
}
