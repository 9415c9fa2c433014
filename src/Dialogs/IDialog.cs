using Bot.Library.Models;
using Telegram.Bot.Types;

namespace Bot.Library.Dialogs;

/// <summary>
/// One multi-step conversation: handles messages and callback queries from one user.
/// </summary>
public interface IDialog
{
    /// <summary>
    /// Passed to steps and finalizers as their DialogName, and shown in system replies.
    /// </summary>
    public string Name { get; }

    public Task Process(Telegram.Bot.Types.Message message, UserInfo userInfo);

    public Task Process(CallbackQuery query, UserInfo userInfo);

    /// <summary>
    /// Called when the dialog ends, to release whatever it holds.
    /// </summary>
    public Task CleanUp();
}

/// <summary>
/// One dialog's serialization of its own mid-flight data, so that it
/// can be resumed later.
/// </summary>
public interface IResumeDialog
{
    /// <summary>
    /// Returns the dialog's state data to persist, or null when there
    /// is nothing worth storing.
    /// </summary>
    public string? PersistStateData();

    /// <summary>
    /// Restores the dialog's state from previously persisted data.
    /// </summary>
    public void LoadStateData(string json);
}
