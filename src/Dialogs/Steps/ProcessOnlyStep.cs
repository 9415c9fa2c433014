/*
 * Step whose Process is a supplied delegate that chooses the result itself; prompting throws
 * NotSupportedException.
 */
namespace Bot.Library.Dialogs.Steps;

public class ProcessOnlyStep : Step
{
    private readonly Func<TurnData, Task<IStepResult>> _action;

    public ProcessOnlyStep(string name, Func<TurnData, Task<IStepResult>> action) : base(name)
    {
        _action = action;
    }

    public override Task<IStepResult> Prompt(TurnData turnData)
    {
        throw new NotSupportedException();
    }

    public override async Task<IStepResult> Process(TurnData turnData)
    {
        return await _action(turnData);
    }
}
