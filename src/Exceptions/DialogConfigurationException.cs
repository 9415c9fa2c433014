/*
 * Plain exception type for dialog setup errors, such as an unknown or unresolvable dialog key.
 */
namespace Bot.Library.Exceptions;

public class DialogConfigurationException : Exception
{
    public DialogConfigurationException(string message) : base(message)
    {
    }

    public DialogConfigurationException(string message, Exception? innerException) : base(message, innerException)
    {
    }
}
