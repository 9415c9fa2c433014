/*
 * Immutable file description: required id and kind, optional name, MIME type and size.
 */
namespace Bot.Library.Abstractions;

public record BotAttachment(
    string FileId,
    string? FileName,
    string? MimeType,
    long? FileSize,
    BotAttachmentKind Kind);
