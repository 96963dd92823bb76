namespace VitalSigns.Core;

/// <summary>The player's food states, in the game's own words.</summary>
public sealed record GameNames(string WellFed, string Overweight);
