namespace Bot.Library.Dialogs.Steps;

/// <summary>
/// What a step hands back to say where the dialog goes next.
/// </summary>
public interface IStepResult;
