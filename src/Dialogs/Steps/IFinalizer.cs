using Bot.Library.Abstractions;
using Microsoft.Extensions.Logging;

namespace Bot.Library.Dialogs.Steps;

/// <summary>
/// A successfully progressed dialog: its own target writes, and
/// whatever reply that dialog was there to produce.
/// </summary>
public interface IFinalizer
{
    /// <summary>
    /// A short name for this finalizer, used to identify in logs where
    /// this came from.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Runs once the dialog's steps have produced the turn data.
    /// </summary>
    public Task Process(TurnData turnData);

    /// <summary>
    /// Set at runtime when a dialog processes: the name of the dialog
    /// this finalizer belongs to.
    /// </summary>
    public string DialogName { get; set; }

    /// <summary>
    /// Set at runtime when a dialog processes: the bot, for sending
    /// messages/documents etc.
    /// </summary>
    public IBotMessenger Bot { get; set; }

    /// <summary>
    /// Set at runtime when a dialog processes: the logger, for
    /// reporting events and exceptions from the dialog process!
    /// </summary>
    public ILogger Logger { get; set; }

    /// <summary>
    /// Set at runtime when a dialog processes: the provider behind this finalizer's replies.
    /// </summary>
    public IBotTextProvider Text { get; set; }
}
