using Bot.Library.Abstractions;
using Microsoft.Extensions.Logging;

namespace Bot.Library.Dialogs.Steps;

/// <summary>
/// One question in a dialog: asks it (Prompt), then checks the answer
/// (Process), handing back an <see cref="IStepResult"/>.
/// </summary>
public interface IStep
{
    /// <summary>
    /// A short name for this step, used to identify in logs where
    /// this came from.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Set at runtime when a dialog executes: the name of the dialog
    /// this step belongs to.
    /// </summary>
    public string DialogName { get; set; }

    /// <summary>
    /// Set at runtime when a dialog executes: the bot, for sending
    /// messages/documents etc.
    /// </summary>
    public IBotMessenger Bot { get; set; }

    /// <summary>
    /// Set at runtime when a dialog executes: the logger, for
    /// reporting events and exceptions from the dialog process!
    /// </summary>
    public ILogger Logger { get; set; }

    /// <summary>
    /// Set at runtime when a dialog executes: the provider behind
    /// whatever overridable text this step shows.
    /// </summary>
    public IBotTextProvider Text { get; set; }

    /// <summary>
    /// Called when a step is about to be completed.
    /// </summary>
    public Task CleanUp();

    /// <summary>
    /// Called when this step runs: its job is to ask something of the
    /// user.
    /// </summary>
    public Task<IStepResult> Prompt(TurnData turnData);

    /// <summary>
    /// Called on the turn following a <see cref="Prompt"/>: checks
    /// whatever the user answered. What it hands back says what
    /// happens next.
    /// </summary>
    public Task<IStepResult> Process(TurnData turnData);
}
