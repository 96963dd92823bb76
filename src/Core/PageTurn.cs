namespace VitalSigns.Core;

// What one turn of the page's watch asks of the stage. Send is for the stage to
// deliver; LogLine is what it reports, null for none.
public readonly record struct PageTurn(PageSend Send, string? LogLine);
