namespace Bot.Library.Abstractions;

/// <summary>
/// Which kind of attachment a caller handed over.
/// </summary>
public enum BotAttachmentKind
{
    /// <summary>
    /// A file sent as a document.
    /// </summary>
    Document,
    /// <summary>
    /// A file sent as a photo.
    /// </summary>
    Photo,
}
