/*
 * Base for dialog steps. Dialog's AddStep fills in Bot, logger, text provider and dialog name,
 * then calls Prompt or Process and acts on the returned result. Derived steps build those results
 * through the protected helpers and may queue messages for CleanUp, which Dialog.CleanUp calls.
 */
using Bot.Library.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Telegram.Bot.Types;

namespace Bot.Library.Dialogs.Steps;

public abstract class Step : IStep
{
    public string Name { get; }
    /// <summary>
    /// Null until AddStep assigns it, so CleanUp and any sending need the step to be registered
    /// first.
    /// </summary>
    public IBotMessenger? Bot { get; set; }
    public string DialogName { get; set; } = string.Empty;
    public ILogger Logger { get; set; } = NullLogger.Instance;
    public IBotTextProvider Text { get; set; } = new DefaultBotTextProvider();
    
    private Queue<Message> CleanList { get; } = new();
    
    protected Step(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Edits queued messages in the order added, each to its stored text, and empties the queue.
    /// </summary>
    public async Task CleanUp()
    {
        while (CleanList.Count > 0)
        {
            var m = CleanList.Dequeue();
            await Bot.EditMessageText(m.Chat.Id, m.MessageId, m.Text ?? "");
        }
    }

    protected void AddClean(Message clean)
    {
        CleanList.Enqueue(clean);
    }
    
    /// <summary>
    /// Steps reached by MoveToNextStep or by a jump without skip are prompted, so they must
    /// override this.
    /// </summary>
    public virtual Task<IStepResult> Prompt(TurnData turnData)
    {
        throw new NotSupportedException();
    }

    public abstract Task<IStepResult> Process(TurnData turnData);

    /// <summary>
    /// Each helper builds a new result object on every access.
    /// </summary>
    protected IStepResult MoveToNextStep => new MoveToNextStep();
    protected IStepResult MoveToStep(int step, bool skipToProcessOfNextStep = false) => new ChangeToStep(step, skipToProcessOfNextStep);
    
    protected IStepResult MoveToStep(string stepName, bool skipToProcessOfNextStep = false) => new ChangeToStepByName(stepName, skipToProcessOfNextStep);
    protected IStepResult FinalizeDialog => new FinalizeDialog(false);
    protected IStepResult FinalizeDialogSkipFinalizer => new FinalizeDialog(true);

    protected IStepResult CancelDialog => new CancelDialog();
    protected IStepResult ChangeTurn => new ChangeTurn();
}

/// <summary>
/// The state delegate is invoked on every read, so the step always sees the dialog's current state
/// object.
/// </summary>
public abstract class Step<T>(string name, Func<T> stateData) : Step(name)
{
    protected T StateData => stateData();
}
