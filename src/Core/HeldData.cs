namespace VitalSigns.Core;

// The page data the script last took, so unchanged data need not be sent again.
public sealed class HeldData
{
    private string? _held;
    private string? _inFlight;
    private bool _isAwaiting;

    // A call not yet answered is not a record.
    public bool Holds(string data) => _held == data && !_isAwaiting;

    /// <summary>
    /// Returns null when the data matches what the script last took, so nothing is sent.
    /// </summary>
    public string? ToSend(string data)
    {
        Begin(data);
        return data == _held ? null : data;
    }

    public string ToInstall(string data)
    {
        Begin(data);
        return data;
    }

    // Only an answer from the script records the data in flight as held.
    public void Answered(string? answer)
    {
        // Any other answer, a timeout or an error included, clears the held data, so the next send
        // goes out in full.
        _held = IsFromScript(answer) ? _inFlight : null;
        _inFlight = null;
        _isAwaiting = false;
    }

    private void Begin(string data)
    {
        // Starting while another call is still waiting means that earlier result is unknown, so
        // nothing counts as held.
        if (_isAwaiting)
        {
            _held = null;
        }
        _inFlight = data;
        _isAwaiting = true;
    }

    private static bool IsFromScript(string? answer) => answer is
        "ok" or "nobar" or "noplayer";
}
