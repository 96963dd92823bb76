namespace VitalSigns.Core;

/// <summary>One food-value change on a stat.</summary>
public readonly record struct FoodMod(int Stat, int Food, double Ratio);
