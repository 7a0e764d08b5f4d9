// Stand-in for WPF-UI's FluentWindow: a plain Window whose content can extend into the title bar.
using System.Windows;
using System.Windows.Shell;

namespace Wpf.Ui.Controls;

public enum WindowBackdropType
{
    None,
    Mica,
}

public class FluentWindow : Window
{
    public static readonly DependencyProperty ExtendsContentIntoTitleBarProperty = DependencyProperty.Register(
        nameof(ExtendsContentIntoTitleBar), typeof(bool), typeof(FluentWindow),
        new PropertyMetadata(false, OnExtendsContentIntoTitleBarChanged));

    /// <summary>
    /// Kept as a value only: this stand-in paints no backdrop, so the window keeps its plain background.
    /// </summary>
    public static readonly DependencyProperty WindowBackdropTypeProperty = DependencyProperty.Register(
        nameof(WindowBackdropType), typeof(WindowBackdropType), typeof(FluentWindow),
        new PropertyMetadata(WindowBackdropType.None));

    /// <summary>
    /// When true, the system title bar is dropped and the window's content fills its whole area; the
    /// top strip of the content still drags the window.
    /// </summary>
    public bool ExtendsContentIntoTitleBar
    {
        get => (bool)GetValue(ExtendsContentIntoTitleBarProperty);
        set => SetValue(ExtendsContentIntoTitleBarProperty, value);
    }

    public WindowBackdropType WindowBackdropType
    {
        get => (WindowBackdropType)GetValue(WindowBackdropTypeProperty);
        set => SetValue(WindowBackdropTypeProperty, value);
    }

    private static void OnExtendsContentIntoTitleBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        WindowChrome.SetWindowChrome(
            (Window)d,
            (bool)e.NewValue
                ? new WindowChrome { CaptionHeight = 16, GlassFrameThickness = new Thickness(0), UseAeroCaptionButtons = false }
                : null);
    }
}
