using System.Collections.Generic;

namespace VitalSigns.Timers.Core;

// What the tab asked to save: either values ready to store, or the reason they were refused.
public abstract record SaveRequest
{
    /// <summary>
    /// Private so only the two nested records can derive: a request is always one or the other.
    /// </summary>
    private SaveRequest()
    {
    }

    public sealed record Accepted(
        double Good,
        double Bad,
        IReadOnlyList<double?> Categories,
        IReadOnlyDictionary<int, double> Buffs,
        IReadOnlyList<string> Notes) : SaveRequest;

    public sealed record Refused(string Problem) : SaveRequest;
}
