using System.Collections.Generic;

namespace VitalSigns.Core;

/// <summary>The stats' details right now, as the tooltip shows them.</summary>
public sealed record Details(
  IReadOnlyList<double> Max,
  IReadOnlyList<IReadOnlyList<LossLine>> Coming,
  IReadOnlyList<BuffRule> Rules,
  double ColdFactor,
  IReadOnlyList<ItemCount> Items,
  string SuppressedBy,
  IReadOnlyList<string> Foods,
  IReadOnlyList<FoodMod> FoodMods,
  IReadOnlyList<IReadOnlyList<GainSource>>? Sources = null);

/// <summary>A named source and its ratio.</summary>
public readonly record struct GainSource(string Name, double Ratio);
