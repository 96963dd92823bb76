namespace VitalSigns.Core;

// Another mod's fitness bar: its builds before 0.1.2 still draw their own.
public static class OtherFitnessBar
{
    public static readonly Version StepsAsideFrom = new(0, 1, 2);

    // installedVersion: the mod's own version, or null when it is not installed.
    public static bool Draws(string? installedVersion)
    {
        if (installedVersion is null)
        {
            return false;
        }
        // A version reported as 1.2.0-beta.1 or 1.2.0+build.1 is 1.2.0's build,
        // and so steps aside.
        string core = installedVersion.Split('-', '+')[0];
        // An unreadable version counts as not drawing.
        return Version.TryParse(core, out Version? found) && found < StepsAsideFrom;
    }
}
