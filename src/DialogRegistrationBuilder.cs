/*
 * Collects dialog registrations as key-to-type pairs, rejects blank or already-used keys and
 * returns itself so calls can chain; the collected map is exposed internally for building the
 * registry.
 */
using Bot.Library.Dialogs;

namespace Bot.Library;

public class DialogRegistrationBuilder
{
    /// <summary>
    /// Case-insensitive, so "Start" and "start" count as the same key and the second Add throws.
    /// </summary>
    private readonly Dictionary<string, Type> _dialogs =
        new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

    internal IReadOnlyDictionary<string, Type> Dialogs => _dialogs;

    public DialogRegistrationBuilder Add<TDialog>(string key) where TDialog : Dialog
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("A dialog key is required", nameof(key));
        }

        if (_dialogs.TryGetValue(key, out var existing))
        {
            throw new ArgumentException(
                $"Dialog key '{key}' is already registered to {existing.Name}", nameof(key));
        }

        _dialogs[key] = typeof(TDialog);

        return this;
    }
}
