// Stand-in for WPF-UI's Button, TextBox, TextBlock and DataGrid: the members the program sets, on top
// of the plain WPF controls.
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Wpf.Ui.Controls;

/// <summary>
/// This stub has only four appearances; WPF-UI's enum also has others, such as Danger, Caution and
/// Transparent, which would not compile against it.
/// </summary>
public enum ControlAppearance
{
    Secondary,
    Primary,
    Info,
    Success,
}

public class Button : System.Windows.Controls.Button
{
    public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
        nameof(Appearance), typeof(ControlAppearance), typeof(Button),
        new PropertyMetadata(ControlAppearance.Secondary, OnAppearanceChanged));

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(object), typeof(Button), new PropertyMetadata(null));

    public Button()
    {
        // The icon goes before the content, in one row.
        var row = new FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
        row.SetValue(System.Windows.Controls.StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
        var icon = new FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter));
        icon.SetBinding(
            System.Windows.Controls.ContentPresenter.ContentProperty,
            new Binding(nameof(Icon)) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Button), 1) });
        var content = new FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter));
        content.SetBinding(System.Windows.Controls.ContentPresenter.ContentProperty, new Binding());
        row.AppendChild(icon);
        row.AppendChild(content);
        ContentTemplate = new DataTemplate { VisualTree = row };
        Padding = new Thickness(12, 5, 12, 5);
    }

    public ControlAppearance Appearance
    {
        get => (ControlAppearance)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }

    /// <summary>An element shown before the content, such as the one a SymbolIcon markup extension gives.</summary>
    public object? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    /// <summary>
    /// This stub paints fixed colours for Primary, Info and Success and falls back to the plain WPF
    /// look for Secondary, whereas WPF-UI takes button colours from its theme resources.
    /// </summary>
    private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (Button)d;
        Color? fill = (ControlAppearance)e.NewValue switch
        {
            ControlAppearance.Primary => Color.FromRgb(0x00, 0x5F, 0xB8),
            ControlAppearance.Info => Color.FromRgb(0x1E, 0x88, 0xE5),
            ControlAppearance.Success => Color.FromRgb(0x0F, 0x7B, 0x0F),
            _ => null,
        };

        if (fill is null)
        {
            button.ClearValue(BackgroundProperty);
            button.ClearValue(ForegroundProperty);
            return;
        }

        button.Background = new SolidColorBrush(fill.Value);
        button.Foreground = Brushes.White;
    }
}

public class TextBox : System.Windows.Controls.TextBox
{
    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(TextBox),
        new PropertyMetadata(string.Empty, (d, _) => ((TextBox)d)._placeholder?.InvalidateVisual()));

    private PlaceholderAdorner? _placeholder;

    public TextBox()
    {
        Loaded += (_, _) =>
        {
            if (_placeholder is not null)
                return;
            _placeholder = new PlaceholderAdorner(this);
            AdornerLayer.GetAdornerLayer(this)?.Add(_placeholder);
        };
    }

    /// <summary>Grey text drawn inside the box while it is empty.</summary>
    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        _placeholder?.InvalidateVisual();
    }

    private sealed class PlaceholderAdorner : Adorner
    {
        public PlaceholderAdorner(TextBox box) : base(box)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var box = (TextBox)AdornedElement;
            if (box.Text.Length > 0 || string.IsNullOrEmpty(box.PlaceholderText))
                return;

            var text = new FormattedText(
                box.PlaceholderText,
                CultureInfo.CurrentCulture,
                box.FlowDirection,
                new Typeface(box.FontFamily, box.FontStyle, box.FontWeight, box.FontStretch),
                box.FontSize,
                Brushes.Gray,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(
                text,
                new Point(box.BorderThickness.Left + box.Padding.Left + 3, box.BorderThickness.Top + box.Padding.Top + 1));
        }
    }
}

/// <summary>
/// This stub adds nothing to the WPF TextBlock, unlike WPF-UI's TextBlock, which adds typography
/// and appearance properties.
/// </summary>
public class TextBlock : System.Windows.Controls.TextBlock
{
}

public class DataGrid : System.Windows.Controls.DataGrid
{
}
