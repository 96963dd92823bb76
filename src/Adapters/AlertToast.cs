/*
 * Builds toast text for an alert using the Chinese flag, logs the alert's stat, level and value,
 * then requests a toast and logs once more when none appears.
 */
using System;
using ExiledToolkit;
using VitalSigns.Core;

namespace VitalSigns.Adapters;

/// <summary>
/// Shows <see cref="AlertText"/> through the toolkit.
/// </summary>
internal static class AlertToast
{
  public static void Show(Alert alert, bool isChinese, Action<string> log)
  {
    var notice = AlertText.Of(alert, isChinese);
    var request = new ToastRequest(AlertText.Source, notice.Title) { Body = notice.Body };
    request.Kind = notice.IsSevere ? ToastKind.Warning : ToastKind.Info;
    request.Key  = notice.Key;

    log($"warning: {alert.Stat} {alert.Level} at {alert.Value}/{alert.Max}");
    // An IsNone result means no toast was shown, so the title is logged.
    if (Toasts.Show(request).IsNone)
      log($"a warning toast was not shown: {notice.Title}");
  }
}
