namespace VitalSigns.Core;

/// <summary>
/// One notice to show: the title, the line under it, whether it is a severe one,
/// and <see cref="Key"/>, a key naming the alert.
/// </summary>
public readonly record struct AlertNotice(string Title, string Body, bool IsSevere, string Key);

/// <summary>
/// The text of alert notices, in Chinese or English.
/// </summary>
public static class AlertText
{
    /// <summary>
    /// The source name shown with notices.
    /// </summary>
    public const string Source = "Vital Signs";

    /// <summary>The stat names in enum order, in English.</summary>
    private static readonly string[] English = ["Satiety", "Morale", "Stamina", "Life"];

    /// <summary>The stat names in enum order, in Chinese.</summary>
    private static readonly string[] Chinese = ["饱腹", "心情", "体力", "生命"];

    /// <summary>
    /// The notice for this alert, in Chinese if <paramref name="isChinese"/>, else English.
    /// </summary>
    public static AlertNotice Of(Alert alert, bool isChinese)
    {
        // The key names only the stat, so every notice for one stat shares a key whatever its
        // level.
        var key = $"vitalsigns.alert.{alert.Stat}";

        // Only fitness alerts carry these levels; stat alerts are always Low.
        if (alert.Level is AlertLevel.Weakened or AlertLevel.NearWeakened)
        {
            var fitness = $"{alert.Value}/{alert.Max}";
            return alert.Level is AlertLevel.Weakened
                ? new AlertNotice(isChinese ? "健康低于30" : "Fitness below 30"
                    , isChinese
                        ? $"健康 {fitness}，你已陷入「亚健康」。"
                        : $"Fitness {fitness}: you are Weakened.", true, key)
                : new AlertNotice(isChinese ? "健康接近「亚健康」" : "Fitness close to Weakened"
                    , isChinese ? $"健康 {fitness}，低于30会陷入「亚健康」。" : $"Fitness {fitness}. Below 30 you become Weakened."
                    , false
                    , key);
        }

        var values = $"{alert.Value}/{alert.Max}";
        // The name arrays are indexed by the stat, so they must stay in enum order. Fitness never
        // reaches here, since its alerts are never Low.
        return isChinese
            ? new AlertNotice($"「{Chinese[(int)alert.Stat]}」偏低", $"「{Chinese[(int)alert.Stat]}」只剩 {values}。", false, key)
            : new AlertNotice($"{English[(int)alert.Stat]} is low", $"{English[(int)alert.Stat]} is down to {values}.", false, key);
    }
}
