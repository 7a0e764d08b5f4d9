/*
 * Observable row for one server's reload result. It starts pending, which shows "Running..." in
 * gray. Changing IsPending or IsSuccess also raises change notifications for StatusText and
 * StatusBrush, so the computed status label and color update in the UI.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigSync.Rcon;

internal partial class ReloadResultItem : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusBrush))]
    private bool isSuccess;

    /// <summary>
    /// Pending takes priority over IsSuccess, so a row counts as OK or Error only once IsPending is
    /// false.
    /// </summary>
    public string StatusText => IsPending ? "Running..." : (IsSuccess ? "OK" : "Error");

    public Brush StatusBrush => IsPending
        ? Brushes.LightGray
        : IsSuccess
            ? new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50))
            : new SolidColorBrush(Color.FromRgb(0xE5, 0x5B, 0x5B));

    [ObservableProperty]
    private string serverName = string.Empty;

    [ObservableProperty]
    private string message = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusBrush))]
    private bool isPending = true;
}
