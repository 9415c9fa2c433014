/*
 * Downloads Telegram files by file id, either into a stream the caller supplies or into a new
 * in-memory buffer.
 */
using Bot.Library.Abstractions;
using Telegram.Bot;

namespace Bot.Library.TelegramBot;

public class TelegramBotFiles : IBotFiles
{
    private readonly ITelegramBotClient _client;

    public TelegramBotFiles(ITelegramBotClient client)
    {
        _client = client;
    }

    public Task DownloadAsync(string fileId, Stream destination, CancellationToken cancellationToken = default)
    {
        return _client.GetInfoAndDownloadFile(fileId, destination, cancellationToken);
    }

    public async Task<MemoryStream> DownloadAsync(string fileId, CancellationToken cancellationToken = default)
    {
        var stream = new MemoryStream();
        await _client.GetInfoAndDownloadFile(fileId, stream, cancellationToken);
        // Rewinds after the download has written, so the caller reads from the start; the returned
        // stream is the caller's to dispose.
        stream.Position = 0;
        return stream;
    }
}
