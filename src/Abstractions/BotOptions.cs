/*
 * Bot settings; the durations are nullable, so leaving one unset stays distinct from setting it to
 * zero.
 */
namespace Bot.Library.Abstractions;

public class BotOptions
{
    public string BotId { get; set; } = string.Empty;
    public string BotName { get; set; } = string.Empty;
    public bool VerboseErrors { get; set; }

    public TimeSpan? DialogTimeout { get; set; }
    public TimeSpan? ConversationRetention { get; set; }
    public TimeSpan? PurgeUsersIdleFor { get; set; }
}
