/*
 * Holds a case-insensitive map from dialog key to type, answers presence checks and type lookups,
 * and throws with every registered key, sorted, when a lookup fails.
 */
using Bot.Library.Dialogs;
using Bot.Library.Exceptions;

namespace Bot.Library.Infrastructure;

/// <summary>
/// Immutable key-to-<see cref="Dialog"/> type map, built once from
/// <see cref="DialogRegistrationBuilder"/> during service registration.
/// </summary>
public class DialogRegistry
{
    private readonly Dictionary<string, Type> _dialogs;

    public DialogRegistry(IReadOnlyDictionary<string, Type> dialogs)
    {
        // Copies into its own ignore-case dictionary, so lookups ignore case whatever comparer the
        // source used; keys differing only by case keep the last one copied.
        _dialogs = new Dictionary<string, Type>(dialogs.Count, StringComparer.OrdinalIgnoreCase);
        foreach (var (key, type) in dialogs)
        {
            _dialogs[key] = type;
        }
    }

    public bool IsRegistered(string dialogKey) => _dialogs.ContainsKey(dialogKey);

    public Type TypeFor(string dialogKey)
    {
        if (_dialogs.TryGetValue(dialogKey, out var type))
        {
            return type;
        }

        throw new DialogConfigurationException(
            $"No dialog is registered under the key '{dialogKey}'. Registered keys: {string.Join(", ", _dialogs.Keys.OrderBy(k => k))}");
    }

    public IReadOnlyCollection<string> Keys => _dialogs.Keys;
}
