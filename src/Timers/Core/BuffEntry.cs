/*
 * Holds a buff's data and builds its BuffKind from Id, IsGood and Category.
 */
using VitalSigns.Timers;

namespace VitalSigns.Timers.Core;

public sealed record BuffEntry(
    int Id, bool IsGood, int Category, double Seconds, string NameEn, string NameZh, string DescEn, string DescZh)
{
    public BuffKind Kind => new(Id, IsGood, Category);
}
