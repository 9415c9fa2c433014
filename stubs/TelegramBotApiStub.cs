// Stand-in for Telegram's Bot API server, which cannot be reached here. Hand it to the real client
// as `new TelegramBotClient(token, new HttpClient(stub))`: the real Telegram.Bot package builds
// every request and parses every reply, and nothing leaves the process. It answers the calls the
// library makes (sendMessage, editMessageText, getFile and the file download) from what was sent
// and added to it.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Bot.Library.Stubs;

public class TelegramBotApiStub : HttpMessageHandler
{
    private readonly object _gate = new();
    private readonly List<Message> _messages = new();
    private readonly Dictionary<string, (TGFile Info, byte[] Content)> _files = new();

    /// <summary>When set, gets one line per sent or edited message: <c>bot&gt; text</c>.</summary>
    public TextWriter? Writer { get; set; }

    /// <summary>Every message the bot sent, in order, as it stands after edits.</summary>
    public IReadOnlyList<Message> Messages
    {
        get { lock (_gate) return _messages.ToList(); }
    }

    /// <summary>Makes a file available to getFile and the download under this id.</summary>
    public void AddFile(string fileId, byte[] content)
    {
        lock (_gate)
            _files[fileId] = (new TGFile
            {
                FileId = fileId,
                FileUniqueId = Guid.NewGuid().ToString("N"),
                FileSize = content.Length,
                FilePath = $"documents/{fileId}",
            }, content);
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var path = request.RequestUri!.AbsolutePath;
        if (request.Method == HttpMethod.Get && path.StartsWith("/file/bot", StringComparison.Ordinal))
            return download(path[(path.IndexOf('/', "/file/bot".Length) + 1)..]);

        var body = request.Content is null
            ? new JsonObject()
            : JsonNode.Parse(await request.Content.ReadAsStringAsync(cancellationToken))!.AsObject();

        lock (_gate)
        {
            return path[(path.LastIndexOf('/') + 1)..] switch
            {
                "sendMessage" => sendMessage(body),
                "editMessageText" => editMessageText(body),
                "getFile" => getFile(body),
                _ => failure(HttpStatusCode.NotFound, "Not Found"),
            };
        }
    }

    private HttpResponseMessage sendMessage(JsonObject body)
    {
        var message = new Message
        {
            Id = _messages.Count + 1,
            Date = DateTime.UtcNow,
            Chat = new Chat { Id = body["chat_id"]!.GetValue<long>(), Type = ChatType.Private },
            Text = body["text"]!.GetValue<string>(),
            ReplyMarkup = inlineKeyboard(body),
        };
        _messages.Add(message);
        Writer?.WriteLine($"bot> {message.Text}");
        return success(message);
    }

    private HttpResponseMessage editMessageText(JsonObject body)
    {
        var chatId = body["chat_id"]!.GetValue<long>();
        var messageId = body["message_id"]!.GetValue<int>();
        var message = _messages.Find(m => m.Chat.Id == chatId && m.Id == messageId);
        if (message is null)
            return failure(HttpStatusCode.BadRequest, "Bad Request: message to edit not found");

        message.Text = body["text"]!.GetValue<string>();
        message.ReplyMarkup = inlineKeyboard(body);
        Writer?.WriteLine($"bot> {message.Text}");
        return success(message);
    }

    private HttpResponseMessage getFile(JsonObject body)
        => _files.TryGetValue(body["file_id"]!.GetValue<string>(), out var file)
            ? success(file.Info)
            : failure(HttpStatusCode.BadRequest, "Bad Request: invalid file_id");

    private HttpResponseMessage download(string filePath)
    {
        lock (_gate)
        {
            foreach (var (info, content) in _files.Values)
                if (info.FilePath == filePath)
                    return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(content) };
        }

        return failure(HttpStatusCode.NotFound, "Not Found");
    }

    /// <summary>Only an inline keyboard stays on a message; reply keyboards belong to the chat.</summary>
    private static InlineKeyboardMarkup? inlineKeyboard(JsonObject body)
        => body["reply_markup"] is JsonObject markup && markup.ContainsKey("inline_keyboard")
            ? markup.Deserialize<InlineKeyboardMarkup>(JsonBotAPI.Options)
            : null;

    private static HttpResponseMessage success<T>(T result)
        => reply(HttpStatusCode.OK, new JsonObject
        {
            ["ok"] = true,
            ["result"] = JsonSerializer.SerializeToNode(result, JsonBotAPI.Options),
        });

    private static HttpResponseMessage failure(HttpStatusCode status, string description)
        => reply(status, new JsonObject
        {
            ["ok"] = false,
            ["error_code"] = (int)status,
            ["description"] = description,
        });

    private static HttpResponseMessage reply(HttpStatusCode status, JsonObject json)
        => new(status) { Content = new StringContent(json.ToJsonString(), Encoding.UTF8, "application/json") };
}
