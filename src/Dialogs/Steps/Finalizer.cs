/*
 * Base for the optional last action of a dialog. SetFinalizer fills in Bot, logger, text provider
 * and dialog name, and Dialog calls Process when a step finalizes.
 */
using Bot.Library.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bot.Library.Dialogs.Steps;

public abstract class Finalizer(string name) : IFinalizer
{
    public string Name { get; } = name;
    public IBotMessenger? Bot { get; set; }
    public ILogger Logger { get; set; } = NullLogger.Instance;
    public IBotTextProvider Text { get; set; } = new DefaultBotTextProvider();
    public string DialogName { get; set; } = string.Empty;

    public abstract Task Process(TurnData turnData);
}

/// <summary>
/// The state delegate is invoked on every read, so the finalizer sees the current value rather than
/// a snapshot.
/// </summary>
public abstract class Finalizer<T>(string name, Func<T> stateData) : Finalizer(name)
{
    protected T StateData => stateData();
}
