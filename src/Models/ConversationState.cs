using System.ComponentModel;
using System.Runtime.CompilerServices;
using Bot.Library.Dialogs;

namespace Bot.Library.Models;

/// <summary>
/// Per-chat conversation record. Each setter marks the record dirty only on a real change, so a
/// save can be skipped while IsDirty stays false.
/// </summary>
public class ConversationState : ITimestamped, INotifyPropertyChanged
{
    public string ID { get; set; } = string.Empty;
    private string _botId = string.Empty;

    public string BotId
    {
        get => _botId;
        set
        {
            if (string.Equals(_botId, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = BotId;
            _botId = value;
            OnPropertyChanged(nameof(BotId), before, BotId);
        }
    }
    private string _userId = string.Empty;

    public string UserId
    {
        get => _userId;
        set
        {
            if (string.Equals(_userId, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = UserId;
            _userId = value;
            OnPropertyChanged(nameof(UserId), before, UserId);
        }
    }

    private long _chatId;

    public long ChatId
    {
        get => _chatId;
        set
        {
            if (_chatId == value)
            {
                return;
            }

            var before = ChatId;
            _chatId = value;
            OnPropertyChanged(nameof(ChatId), before, ChatId);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Null to null is no change. Null to a value, or any unequal pair, sets the dirty flag. The
    /// flag is never cleared here, only by MakeClean.
    /// </summary>
    private void OnPropertyChanged(string? propertyName, object? before, object? after)
    {
        // Boxed values compare with Equals, so value types such as long and bool compare by value,
        // not by reference.
        if (before == null && after == null) return;
        if (before == null || !before.Equals(after))
        {
            IsDirty = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [NotPersisted] public bool IsDirty { get; private set; }
    /// <summary>
    /// Call after a successful save. Clearing it earlier would make later changes look already
    /// stored.
    /// </summary>
    public void MakeClean()
    {
        IsDirty = false;
    }


    public DateTime Created { get; set; }
    public DateTime LastModified { get; set; }

    // ── Dialog slice ─────────────────────────────────────────────────────────
    // ActualDialog is the live runtime instance and is never persisted.

    [NotPersisted]
    public Dialog? ActualDialog { get; private set; }

    /// <summary>
    /// Cheap presence-only check for the live in-memory dialog.
    /// </summary>
    public bool HasActualDialog => ActualDialog != null;

    /// <summary>
    /// True when there's no live dialog in memory but a <see cref="DialogKey"/> is set,
    /// i.e. an active dialog may exist in storage and needs to be lazily fetched and
    /// re-materialized (<see cref="InstantiateDialog"/>) before use.
    /// </summary>
    public bool ShouldLoadActualDialog => !HasActualDialog && !string.IsNullOrEmpty(DialogKey);

    /// <summary>
    /// Passing null routes through RemoveDialog, so the old dialog's CleanUp still runs.
    /// </summary>
    public async Task SetDialog(Dialog? dialog)
    {
        if (dialog == null)
        {
            await RemoveDialog();
            return;
        }

        // Keyed by the dialog's code-given key (set by the DialogFactory), independent of its type.
        ActualDialog = dialog;
        // The key is what gets persisted; the live instance is runtime-only and is rebuilt from
        // the key on load.
        DialogKey = dialog.Key;
    }

    // ── Persisted dialog members ─────────────────────────────────────────────

    private string? _dialogKey;

    public string? DialogKey
    {
        get => _dialogKey;
        set
        {
            if (string.Equals(_dialogKey, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = DialogKey;
            _dialogKey = value;
            OnPropertyChanged(nameof(DialogKey), before, DialogKey);
        }
    }

    public async Task RemoveDialog()
    {
        if (ActualDialog != null)
        {
            await ActualDialog.CleanUp();
        }

        // Cleared even when there was no live dialog, so a persisted key with no materialized
        // instance is still wiped.
        ForceClearDialog();
    }

    /// <summary>
    /// Clears the dialog slice of the session synchronously, without invoking
    /// <c>Dialog.CleanUp()</c>. Used when <see cref="RemoveDialog"/>'s cleanup faults and we must
    /// still drop the dialog rather than leave it stuck.
    /// </summary>
    public void ForceClearDialog()
    {
        ActualDialog = null;
        StateData = null;
        DialogKey = null;
        // Resets to step 0 so a later dialog does not resume at the old step.
        DialogStep = 0;
    }

    // ── Round-trip helpers ───────────────────────────────────────────────────

    /// <summary>
    /// Pull the runtime dialog down into the persisted slice before saving:
    /// copies <c>CurrentStep</c> and lets a resumable dialog serialize its inputs.
    /// No-op when there is no materialized dialog.
    /// </summary>
    public void PersistDialog()
    {
        if (ActualDialog == null) return;

        // Must run before saving; otherwise the stored step lags behind the live dialog.
        DialogStep = ActualDialog.CurrentStep;
        if (ActualDialog is IResumeDialog resume)
        {
            StateData = resume.PersistStateData();
        }
    }

    /// <summary>
    /// Rebuild <see cref="ActualDialog"/> after a fresh load: restores
    /// <c>CurrentStep</c> then lets a resumable dialog read the persisted inputs back.
    /// No-op when there is no materialized dialog.
    /// </summary>
    public void InstantiateDialog()
    {
        if (ActualDialog == null) return;

        // The step is restored before LoadStateData, so a resumable dialog reads its inputs with
        // the correct step already set.
        ActualDialog.CurrentStep = DialogStep;
        // Only a waiting dialog is ever persisted, so that is the state it comes back in.
        ActualDialog.State = DialogState.Waiting;
        if (ActualDialog is IResumeDialog resume)
        {
            resume.LoadStateData(StateData);
        }
    }

    private int _dialogStep;

    public int DialogStep
    {
        get => _dialogStep;
        // Set only through PersistDialog or ForceClearDialog, so it changes together with the live
        // dialog.
        protected set
        {
            if (_dialogStep == value)
            {
                return;
            }

            var before = DialogStep;
            _dialogStep = value;
            OnPropertyChanged(nameof(DialogStep), before, DialogStep);
        }
    }

    private string? _stateData;

    public string? StateData
    {
        get => _stateData;
        protected set
        {
            if (string.Equals(_stateData, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = StateData;
            _stateData = value;
            OnPropertyChanged(nameof(StateData), before, StateData);
        }
    }
}
