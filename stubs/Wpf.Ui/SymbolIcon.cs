// Stand-in for WPF-UI's symbol icons: the symbols the program's windows use, drawn as text glyphs.
using System.Windows;
using System.Windows.Markup;

namespace Wpf.Ui.Controls;

public enum SymbolRegular
{
    ArrowClockwise24,
    Chat24,
    Dismiss24,
}

/// <summary>An icon element showing one symbol, placed before a button's content.</summary>
public class SymbolIcon : System.Windows.Controls.TextBlock
{
    public SymbolIcon(SymbolRegular symbol)
    {
        Text = symbol switch
        {
            SymbolRegular.ArrowClockwise24 => "\u21BB",
            SymbolRegular.Chat24 => "\U0001F4AC",
            _ => "\u2715",
        };
        Margin = new Thickness(0, 0, 6, 0);
        VerticalAlignment = VerticalAlignment.Center;
    }
}

/// <summary>Backs the <c>{ui:SymbolIcon Symbol=…}</c> markup: gives a new icon element at each use.</summary>
[MarkupExtensionReturnType(typeof(SymbolIcon))]
public class SymbolIconExtension : MarkupExtension
{
    public SymbolRegular Symbol { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider) => new SymbolIcon(Symbol);
}
