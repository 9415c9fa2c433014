/*
 * Marker result: Dialog prompts the next higher-numbered step.
 */
namespace Bot.Library.Dialogs.Steps;

public class MoveToNextStep : IStepResult;
