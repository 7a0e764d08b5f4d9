// Stand-in for WPF-UI's theme and control resource dictionaries: the keys the program's windows look up.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Controls;

/// <summary>The theme's brushes.</summary>
public class ThemesDictionary : ResourceDictionary
{
    public ThemesDictionary()
    {
        Add("TextFillColorSecondaryBrush", new SolidColorBrush(Color.FromRgb(0x5F, 0x5F, 0x5F)));
        Add("ApplicationAccentColorBrush", new SolidColorBrush(Color.FromRgb(0x00, 0x5F, 0xB8)));
    }
}

/// <summary>The text styles of the controls.</summary>
public class ControlsDictionary : ResourceDictionary
{
    public ControlsDictionary()
    {
        Add("CaptionTextBlockStyle", TextStyle(12, FontWeights.Normal));
        Add("BodyStrongTextBlockStyle", TextStyle(14, FontWeights.SemiBold));
    }

    private static Style TextStyle(double fontSize, FontWeight fontWeight)
    {
        var style = new Style(typeof(System.Windows.Controls.TextBlock));
        style.Setters.Add(new Setter(System.Windows.Controls.TextBlock.FontSizeProperty, fontSize));
        style.Setters.Add(new Setter(System.Windows.Controls.TextBlock.FontWeightProperty, fontWeight));
        return style;
    }
}
