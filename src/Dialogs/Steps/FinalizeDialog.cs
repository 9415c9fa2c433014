/*
 * Result that completes the dialog, running its finalizer unless skipped.
 */
namespace Bot.Library.Dialogs.Steps;

public class FinalizeDialog(bool skipFinalizingStep = false) : IStepResult
{
    public bool SkipFinalizingStep { get; } = skipFinalizingStep;
}
