namespace VitalSigns.Core;

// What a turn of the page's watch sends. Nothing comes first: it is the default, and PageWatch
// reads it as no call awaited.
public enum PageSend
{
    Nothing,
    Check,
    Install,
}
