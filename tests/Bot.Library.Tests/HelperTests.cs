/*
 * Covers the library's smaller helpers one at a time. It tests attachment picking on a Message,
 * file download through IBotFiles against files added to the Telegram API stub, and yes/no
 * reading. It also tests first-word and regex matching, command ids scoped to a dialog, and the
 * per-chat lock. Only the download test needs a TestHost; the others call the helpers directly.
 */
using Bot.Library.Abstractions;
using Bot.Library.Dialogs;
using Bot.Library.Extensions;
using Bot.Library.Infrastructure;
using Telegram.Bot.Types;

namespace Bot.Library.Tests;

public class HelperTests
{
    [Fact]
    public void TryGetAttachmentPrefersADocumentElseTheLargestPhoto()
    {
        // The first photo has no FileSize and the second has 900, so "large" is expected as the
        // largest.
        var photos = new[] { new PhotoSize { FileId = "small" }, new PhotoSize { FileId = "large", FileSize = 900 } };

        // A message carrying both a document and photos gives the document.
        Assert.True(new Message { Document = new Document { FileId = "doc", FileName = "a.pdf" }, Photo = photos }.TryGetAttachment(out var document));
        Assert.Equal(("doc", "a.pdf", BotAttachmentKind.Document), (document.FileId, document.FileName, document.Kind));

        Assert.True(new Message { Photo = photos }.TryGetAttachment(out var photo));
        Assert.Equal(("large", 900L, BotAttachmentKind.Photo), (photo.FileId, photo.FileSize, photo.Kind));

        Assert.False(new Message { Text = "no file" }.TryGetAttachment(out _));
    }

    [Fact]
    public async Task FilesAreDownloadedIntoAStreamOrAsARewoundMemoryStream()
    {
        var host = new TestHost();
        byte[] content = [1, 2, 3, 4, 5];
        // Registers the bytes with the stub so that getFile and the following download both
        // resolve "file-1".
        host.Telegram.AddFile("file-1", content);
        var files = host.Get<IBotFiles>();

        var destination = new MemoryStream();
        await files.DownloadAsync("file-1", destination);
        Assert.Equal(content, destination.ToArray());

        using var buffered = await files.DownloadAsync("file-1");
        // The buffered overload is expected to hand back its stream rewound to position 0, ready
        // to read.
        Assert.Equal(0, buffered.Position);
        Assert.Equal(content, buffered.ToArray());
    }

    [Theory]
    [InlineData(" Yes ", YesOrNo.Yes)]
    [InlineData("nej", YesOrNo.No)]
    [InlineData("maybe", YesOrNo.Unknown)]
    [InlineData(null, YesOrNo.Unknown)]
    public void AsYesOrNoAnswerReadsTextOnly(string? text, YesOrNo expected)
    {
        var message = text is null ? new Message { Photo = [new PhotoSize { FileId = "p" }] } : new Message { Text = text };
        Assert.Equal(expected, message.AsYesOrNoAnswer());
    }

    [Fact]
    public void TrySimpleTextMatchesOnTheFirstWord()
    {
        Assert.True(Dialog.TrySimpleText(new Message { Text = "Hello there" }, ["hello"]));
        // "hello" is not the first word here, so it does not match.
        Assert.False(Dialog.TrySimpleText(new Message { Text = "say hello" }, ["hello"]));
    }

    [Fact]
    public void TryRegexTextMatchesTheLoweredText()
    {
        Assert.True(Dialog.TryRegexText(new Message { Text = "Order 42" }, "^order [0-9]+$"));
        // By default the text is lowered before matching, so "Order" fits the lowercase pattern;
        // with caseInsensitive false it does not.
        Assert.False(Dialog.TryRegexText(new Message { Text = "Order 42" }, "^order [0-9]+$", caseInsensitive: false));
    }

    [Fact]
    public void CommandIdsRoundTripWithinTheirOwnDialogOnly()
    {
        // Only command ids are used, so no messenger is given.
        var steps = new StepsDialog(null!);
        var id = steps.CreateCommandId("pick-one");

        Assert.Equal("pick-one", steps.GetCommandName(id));
        // An id made for a dialog keyed "other" is not read back by the "steps" dialog, and
        // neither is a name containing "!".
        Assert.Null(steps.GetCommandName("other<cmd:pick-one>"));
        Assert.Null(steps.GetCommandName("steps<cmd:pick!>"));
    }

    [Fact]
    public async Task ASecondAcquireForTheSameChatWaitsForTheFirstRelease()
    {
        var locks = new ChatLockProvider();
        var first = await locks.AcquireAsync(5);
        var second = locks.AcquireAsync(5);
        Assert.False(second.IsCompleted);

        first.Dispose();
        using var held = await second.WaitAsync(TimeSpan.FromSeconds(5));
        // Disposing the first handle a second time must not release the lock now held by the
        // second acquire, as the final check shows.
        first.Dispose();

        Assert.False(locks.AcquireAsync(5).IsCompleted);
    }
}
