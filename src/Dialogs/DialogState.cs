/*
 * Lists the four states a dialog can be in: new, waiting, complete, cancelled.
 */
namespace Bot.Library.Dialogs;

public enum DialogState
{
    New,
    Waiting,
    Complete,
    Cancelled
}
