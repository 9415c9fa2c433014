/*
 * Adds a typed state object to Dialog that round-trips through System.Text.Json: PersistStateData
 * produces the JSON and LoadStateData restores it.
 */
using System.Text.Json;
using Bot.Library.Abstractions;
using Bot.Library.Exceptions;

namespace Bot.Library.Dialogs;

public abstract class ResumeDialog<T>(IBotMessenger bot, string name) : Dialog(bot, name), IResumeDialog where T : class
{
    public T? StateData { get; set; }

    /// <summary>
    /// Null or empty input leaves StateData untouched; JSON that deserializes to null throws.
    /// </summary>
    public void LoadStateData(string? json)
    {
        if (string.IsNullOrEmpty(json))
            return;

        var state = JsonSerializer.Deserialize<T>(json)
                    ?? throw new DialogConfigurationException($"Persisted state for dialog {Name} deserialized to null");

        StateData = state;
    }

    public string? PersistStateData()
    {
        // Nothing is stored while StateData is unset, so the JSON "null" never reaches LoadStateData.
        return StateData is null ? null : JsonSerializer.Serialize(StateData);
    }
}
