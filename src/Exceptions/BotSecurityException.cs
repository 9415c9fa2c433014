/*
 * Exception that carries the UserInfo it concerns; neither constructor sets User, so the code
 * throwing it assigns the user.
 */
using Bot.Library.Models;

namespace Bot.Library.Exceptions;

public class BotSecurityException : Exception
{
    public BotSecurityException(string message) : base(message)
    {
    }

    public BotSecurityException(string message, Exception? innerException) : base(message, innerException)
    {
    }

    public UserInfo User { get; set; } = null!;
}
