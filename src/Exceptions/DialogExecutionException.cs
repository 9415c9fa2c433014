namespace Bot.Library.Exceptions;

/// <summary>
/// Declared in the Exceptions namespace even though the file sits among the dialogs.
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
