namespace Bot.Library.Abstractions;

/// <summary>
/// Getting a user's file, whatever kind of attachment it came in as.
/// </summary>
public interface IBotFiles
{
    /// <summary>
    /// The largest file size to download: 20 MiB.
    /// </summary>
    public const long MaxDownloadSize = 20 * 1024 * 1024;

    /// <summary>
    /// Writes the file into a stream the caller owns; MaxDownloadSize caps what is fetched.
    /// </summary>
    public Task DownloadAsync(string fileId, Stream destination, CancellationToken cancellationToken = default);

    /// <summary>
    /// Convenience wrapper around the caller-supplied-stream overload,
    /// for the common case of just needing the bytes back rather than
    /// writing them somewhere purpose-built.
    /// </summary>
    public Task<MemoryStream> DownloadAsync(string fileId, CancellationToken cancellationToken = default);
}
