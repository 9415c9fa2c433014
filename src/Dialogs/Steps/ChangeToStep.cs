/*
 * Result that jumps to a step by number, its position in add order starting at 0.
 */
namespace Bot.Library.Dialogs.Steps;

public class ChangeToStep : IStepResult
{
    public int NextStep { get; set; }
    public bool SkipToProcessOfNextStep { get; set; }

    public ChangeToStep(int nextStep, bool skipToProcessOfNextStep = false)
    {
        NextStep = nextStep;
        SkipToProcessOfNextStep = skipToProcessOfNextStep;
    }
}
