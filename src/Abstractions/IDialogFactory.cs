using Bot.Library.Dialogs;

namespace Bot.Library.Abstractions;

/// <summary>
/// Creates fresh dialog instances by the ConversationState.DialogKey
/// a consumer persisted, without the library knowing how those keys
/// map to concrete dialog types.
/// </summary>
public interface IDialogFactory
{
    /// <summary>
    /// A fresh instance of the dialog registered under
    /// <paramref name="dialogKey"/>.
    /// </summary>
    public Dialog Create(string dialogKey);

    /// <summary>
    /// Whether a dialog is registered under this key.
    /// </summary>
    public bool IsRegistered(string dialogKey);
}
