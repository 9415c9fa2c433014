/*
 * Marker result: Dialog sends the conversation-ended text and sets Cancelled.
 */
namespace Bot.Library.Dialogs.Steps;

public class CancelDialog : IStepResult;
