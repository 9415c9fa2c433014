/*
 * Pass-through step whose Process only hands control to the following step's Prompt.
 */
namespace Bot.Library.Dialogs.Steps;

public class MoveOnStep : Step
{
    /// <summary>
    /// Default name collides in AddStep, so a second unnamed MoveOnStep throws
    /// DialogConfigurationException.
    /// </summary>
    public MoveOnStep(string? name = null) : base(name ?? "MoveOnStep")
    {
    }

    public override Task<IStepResult> Prompt(TurnData turnData)
    {
        throw new NotSupportedException();
    }

    public override async Task<IStepResult> Process(TurnData turnData)
    {
        await Task.Yield();
        return MoveToNextStep;
    }
}
