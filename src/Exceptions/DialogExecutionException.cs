namespace Bot.Library.Exceptions;

/// <summary>
/// Thrown to stop a dialog on purpose; its message is shown to the chat as it is.
/// </summary>
public class DialogExecutionException : Exception
{
    public DialogExecutionException(string message) : base(message)
    {
    }

    public DialogExecutionException(string message, Exception? innerException) : base(message, innerException)
    {
    }
}
