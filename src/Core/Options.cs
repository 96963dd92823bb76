namespace VitalSigns.Core;

/// <summary>
/// What the player picks in the mod settings.
/// </summary>
public sealed record Options(
  bool Weight = true,
  bool Stripes = true,
  bool Tooltips = true,
  bool GameText = true,
  bool Cures = true,
  int BarSize = BarSize.Default,
  int BuffSize = BarSize.Default,
  bool Fitness = true,
  int TooltipSize = BarSize.TooltipDefault);
