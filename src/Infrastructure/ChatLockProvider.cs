namespace Bot.Library.Infrastructure;

/// <summary>
/// A fixed pool of per-chat locks shared by the whole process; BotController passes the user's ID
/// as the key, since a conversation belongs to the user in every chat. A chat maps to exactly one
/// stripe, so every update for the same chat funnels through the same semaphore (mutual
/// exclusion) while different chats almost always land on different stripes and proceed in
/// parallel.
///
/// <remarks>
/// Why striped rather than a <c>ConcurrentDictionary&lt;chatId, SemaphoreSlim&gt;</c>:
/// a per-chat dictionary grows by one semaphore per chat that ever messages the bot. A fixed
/// <c>N</c> keeps that lock memory constant and predictable instead of scaling with the chat
/// and user count.
/// </remarks>
/// </summary>
public class ChatLockProvider
{
    /// <summary>
    /// A fixed pool of 64 stripes. Two different chats can share a stripe and then wait for each
    /// other, but memory stays constant.
    /// </summary>
    private const int StripeCount = 64;
    private readonly SemaphoreSlim[] _stripes = createStripes();

    private static SemaphoreSlim[] createStripes()
    {
        var stripes = new SemaphoreSlim[StripeCount];
        for (var i = 0; i < StripeCount; i++)
        {
            // A count of 1 with a maximum of 1 gives one holder at a time per stripe.
            stripes[i] = new SemaphoreSlim(1, 1);
        }

        return stripes;
    }

    /// <summary>Wait for this chat's stripe and return a handle that releases it on dispose.</summary>
    public async Task<IDisposable> AcquireAsync(long chatId, CancellationToken cancellationToken = default)
    {
        var semaphore = _stripes[stripeFor(chatId)];
        // If the wait is cancelled it throws and nothing is acquired, so no release handle exists
        // to misuse.
        await semaphore.WaitAsync(cancellationToken);
        return new Release(semaphore);
    }

    /// <summary>
    /// Masked modulo so a negative chat id still lands on a valid non-negative index.
    /// <c>Math.Abs</c> would fault on a hash code of <c>int.MinValue</c>; the mask has no such
    /// edge case and ids of either sign spread evenly. Deterministic within a process; the
    /// locking is in-process only.
    /// </summary>
    private static int stripeFor(long chatId)
        => (chatId.GetHashCode() & int.MaxValue) % StripeCount;

    private sealed class Release : IDisposable
    {
        private readonly SemaphoreSlim _semaphore;
        private bool _released;

        public Release(SemaphoreSlim semaphore)
        {
            _semaphore = semaphore;
        }

        public void Dispose()
        {
            // Makes Dispose idempotent, so a second dispose cannot release the semaphore twice and
            // let two holders in.
            if (_released)
            {
                return;
            }

            _released = true;
            _semaphore.Release();
        }
    }
}
