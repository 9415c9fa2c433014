/*
 * Marker result: Dialog sets Waiting and stops until the next message arrives.
 */
namespace Bot.Library.Dialogs.Steps;

public class ChangeTurn : IStepResult;
