/*
 * Result that jumps to a step by name; Dialog throws if no step has that name.
 */
namespace Bot.Library.Dialogs.Steps;

public class ChangeToStepByName : IStepResult
{
    public string NextStepName { get; set; }
    public bool SkipToProcessOfNextStep { get; set; }

    public ChangeToStepByName(string nextStepName, bool skipToProcessOfNextStep = false)
    {
        NextStepName = nextStepName;
        SkipToProcessOfNextStep = skipToProcessOfNextStep;
    }
}
