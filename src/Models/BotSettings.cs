namespace Bot.Library.Models;

/// <summary>
/// Per-bot settings; both time spans are opt-in, and null leaves the feature switched off.
/// </summary>
public class BotSettings : ITimestamped
{
    public string ID { get; set; } = string.Empty;

    /// <summary>
    /// How long a user may stay idle before being purged. <c>null</c> (default) disables it.
    /// </summary>
    public TimeSpan? PurgeUsersIdleFor { get; set; }

    /// <summary>
    /// Inactivity timeout for a dialog that waits for a reply. <c>null</c> (default) disables it.
    /// </summary>
    public TimeSpan? DialogTimeout { get; set; }

    public DateTime Created { get; set; }
    public DateTime LastModified { get; set; }
}
