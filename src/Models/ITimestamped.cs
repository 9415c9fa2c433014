namespace Bot.Library.Models;

/// <summary>
/// Member-tracking for every record the bot persists — when a row
/// was first written and when it last changed.
/// </summary>
public interface ITimestamped
{
    /// <summary>
    /// When the row was first written.
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// The idle-user sweep compares this against its cutoff.
    /// </summary>
    public DateTime LastModified { get; set; }
}
