/*
 * Runs a multi-step conversation. A subclass registers steps in order with AddStep, each keyed by
 * its position from 0, and may add one finalizer. Each incoming message is wrapped in a TurnData
 * and handed to the current step's Process. The step's result drives NextStep, which may prompt or
 * process further steps in the same turn until one returns a turn change, a cancellation or a
 * finalization. Logger and text provider are shared with all steps and the finalizer, and CleanUp
 * edits the messages queued with AddClean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bot.Library.Abstractions;
using Bot.Library.Dialogs.Steps;
using Bot.Library.Exceptions;
using Bot.Library.Extensions;
using Bot.Library.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library.Dialogs;

public abstract class Dialog : IDialog
{
    private string? _key;
    private ILogger _logger = NullLogger.Instance;
    private IBotTextProvider _text = new DefaultBotTextProvider();
    private readonly Dictionary<int, IStep> _steps = new();
    private IFinalizer? _finalizer;

    protected Dialog(IBotMessenger bot, string name)
    {
        Bot = bot;
        Name = name;
    }

    public IBotMessenger Bot { get; }

    public string Name { get; }

    /// <summary>
    /// Falls back to Name until an internal caller sets a distinct key.
    /// </summary>
    public string Key
    {
        get => _key ?? Name;
        internal set => _key = value;
    }

    /// <summary>
    /// Setting this also updates every step and the finalizer already added, and later ones get it
    /// in AddStep or SetFinalizer, so setup order does not matter; Text below works the same way.
    /// </summary>
    public ILogger Logger
    {
        get => _logger;
        set
        {
            _logger = value;
            foreach (var step in _steps.Values)
                step.Logger = value;

            if (_finalizer != null)
                _finalizer.Logger = value;
        }
    }

    public IBotTextProvider Text
    {
        get => _text;
        set
        {
            _text = value;
            foreach (var step in _steps.Values)
                step.Text = value;

            if (_finalizer != null)
                _finalizer.Text = value;
        }
    }

    public bool VerboseErrors { get; internal set; }

    public DialogState State { get; set; }
    protected int StepAddCount { get; private set; }

    /// <summary>
    /// Names must be unique within the dialog. The step's number is StepAddCount, so the first step
    /// added is 0, where CurrentStep starts.
    /// </summary>
    protected void AddStep(IStep step)
    {
        if (_steps.Values.Any(s => s.Name == step.Name))
            throw new DialogConfigurationException(
                $"Another step with the name {step.Name} already exists in dialog {Name}");

        step.DialogName = Name;
        step.Bot = Bot;
        step.Logger = Logger;
        step.Text = Text;
        _steps.Add(StepAddCount, step);
        StepAddCount++;
    }

    protected void SetFinalizer(IFinalizer finalizer)
    {
        if (_finalizer != null)
            throw new DialogConfigurationException("Finalizer already set");

        finalizer.DialogName = Name;
        finalizer.Bot = Bot;
        finalizer.Logger = Logger;
        finalizer.Text = Text;
        _finalizer = finalizer;
    }

    public int CurrentStep { get; protected internal set; }

    /// <summary>
    /// By default callbacks are refused with a message; a query without a message is only logged.
    /// </summary>
    public virtual async Task Process(CallbackQuery query, UserInfo userInfo)
    {
        var message = query?.Message;
        if (message == null)
        {
            _logger.LogWarning("CallbackQuery is null. This should never happen.");
            return;
        }

        await Bot.SendMessage(message.Chat.Id,
            Text.CallbackNotSupported(BotTextContext.For(userInfo), Name));
    }

    /// <summary>
    /// The message goes to the current step's Process, not its Prompt, so a step that prompted and
    /// returned ChangeTurn gets the reply here. Any exception from the chain cancels the dialog and
    /// is reported to the chat, including an unknown step number.
    /// </summary>
    public virtual async Task Process(Message message, UserInfo userInfo)
    {
        TurnData = new TurnData(userInfo, message);

        try
        {
            await NextStep(true);
        }
        catch (Exception e)
        {
            State = DialogState.Cancelled;
            await FailureReporter.ReportAsync(e, _logger, Bot, Text, BotTextContext.For(userInfo), message.Chat.Id,
                $"Dialog {Name}", VerboseErrors);
        }
    }

    protected async Task NextStep(bool skipToProcessOfNextStep = false)
    {
        // Throws KeyNotFoundException when CurrentStep names no step, for example when no steps
        // exist or after ChangeToStep(7) in a three-step dialog.
        var actualStep = _steps[CurrentStep];
        IStepResult next;

        if (skipToProcessOfNextStep)
            next = await actualStep.Process(TurnData);
        else
            next = await actualStep.Prompt(TurnData);

        switch (next)
        {
            case MoveToNextStep:
                // Picks the smallest higher step number and prompts it: from step 1 with steps 0–3
                // this gives 2. From the last step the set is empty, Min throws, and Process's
                // catch ends the dialog. The target must override Prompt, because Step's default
                // throws NotSupportedException.
                CurrentStep = _steps.Keys.OrderBy(p => p).Where(p => p > CurrentStep).Min();
                await NextStep();
                break;

            case ChangeToStep cs:
                CurrentStep = cs.NextStep;
                await NextStep(cs.SkipToProcessOfNextStep);
                break;

            case ChangeToStepByName csbn:
                int? actualStepNumber = null;
                foreach (var stepKeyValue in _steps.Where(p => p.Value?.Name == csbn.NextStepName))
                {
                    //It will iterate over all steps but if there are more than one with the same name, the latest one will be the one that actually gets used.
                    actualStepNumber = stepKeyValue.Key;
                }

                if (actualStepNumber == null)
                {
                    throw new DialogConfigurationException($"Step {csbn.NextStepName} does not exist in {Name}");
                }

                CurrentStep = actualStepNumber.Value;
                await NextStep(csbn.SkipToProcessOfNextStep);
                break;

            // The only result that leaves the dialog running: CurrentStep is kept, so the next
            // message resumes at this step.
            case ChangeTurn:
                State = DialogState.Waiting;
                return;

            case CancelDialog:
                await Bot.SendMessage(TurnData.Message.Chat.Id, Text.ConversationEnded(BotTextContext.For(TurnData.UserInfo)), ParseMode.None, new ReplyKeyboardRemove());
                State = DialogState.Cancelled;
                break;

            case FinalizeDialog f:
                // The finalizer is optional; the dialog is Complete either way.
                if (!f.SkipFinalizingStep)
                {
                    if (_finalizer != null)
                        await _finalizer.Process(TurnData);
                }

                State = DialogState.Complete;
                break;

            default:
                // Any other result type, null included, is rejected.
                throw new ArgumentOutOfRangeException("stepResult");
        }
    }

    protected TurnData TurnData { get; private set; }

    /// <summary>
    /// Compares only the first space-separated word: "yes please" matches "Yes" when
    /// case-insensitive, but "yes,please" stays one word and does not.
    /// </summary>
    public static bool TrySimpleText(Message message, string[] acceptedWords, bool caseInsensitive = true)
    {
        if (message.Type != MessageType.Text)
            return false;

        var text = message.GetText(false);
        if (string.IsNullOrEmpty(text))
            return false;

        var word = text.Split(' ').First();
        return acceptedWords.Contains(word,
            caseInsensitive ? StringComparer.InvariantCultureIgnoreCase : StringComparer.InvariantCulture);
    }

    /// <summary>
    /// The flag is passed to GetText only; Regex.IsMatch runs with default options and matches
    /// anywhere in the text unless the pattern is anchored.
    /// </summary>
    public static bool TryRegexText(Message message, string pattern, bool caseInsensitive = true)
    {
        if (message.Type != MessageType.Text)
            return false;

        var text = message.GetText(caseInsensitive);
        if (string.IsNullOrEmpty(text))
            return false;

        return System.Text.RegularExpressions.Regex.IsMatch(text, pattern);
    }
    
    private Queue<Message> CleanList { get; } = new();

    protected void AddClean(Message clean)
    {
        CleanList.Enqueue(clean);
    }

    /// <summary>
    /// Dequeues messages in the order they were added and edits each to its stored text, or to
    /// empty text when it has none; then every step runs its own CleanUp. Draining the queue means
    /// a second call edits nothing again.
    /// </summary>
    public async Task CleanUp()
    {
        while (CleanList.Count > 0)
        {
            var m = CleanList.Dequeue();
            await Bot.EditMessageText(m.Chat.Id, m.MessageId, m.Text ?? "");
        }
        
        foreach (var step in _steps.Values)
        {
            await step.CleanUp();
        }
    }
}
