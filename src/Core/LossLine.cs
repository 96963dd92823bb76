namespace VitalSigns.Core;

/// <summary>
/// One buff's loss: <paramref name="Amount"/> points, on the buff whose id is
/// <paramref name="BuffId"/>, last counted at <paramref name="LastAt"/>.
/// </summary>
public readonly record struct LossLine(int BuffId, double Amount, int LastAt);
