using System.Threading;

namespace VitalSigns.Core;

// A mod call is answered on the web view's thread, which is not the game thread.
// The reply is handed over here and read back on the game thread.
public sealed class ReplySlot
{
    private int _current;
    private string? _reply;
    // Offer's check and store must not straddle an Open, or a late reply lands after Open
    // has cleared the slot.
    private readonly object _gate = new();

    // Takes a number and forgets the last one's reply: an answer that outlives its
    // wait has to name its call.
    public int Open()
    {
        // The number goes up before the old reply is cleared, so an Offer for the earlier call can
        // no longer match.
        lock (_gate)
        {
            int number = Interlocked.Increment(ref _current);
            Interlocked.Exchange(ref _reply, null);
            return number;
        }
    }

    public void Offer(int call, string reply)
    {
        // Replies from superseded calls are dropped.
        lock (_gate)
        {
            if (call == Volatile.Read(ref _current))
            {
                Interlocked.Exchange(ref _reply, reply);
            }
        }
    }

    /// <summary>
    /// Each reply is taken once; a second Take returns null.
    /// </summary>
    public string? Take() => Interlocked.Exchange(ref _reply, null);
}
