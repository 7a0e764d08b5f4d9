// Stand-in for WPF-UI's MessageBox: a small modal window with the content and one close button.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class MessageBox : Window
{
    public MessageBox()
    {
        SizeToContent = SizeToContent.WidthAndHeight;
        MinWidth = 320;
        MaxWidth = 560;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    public string CloseButtonText { get; set; } = "Close";

    /// <summary>
    /// Shows the window modally, its content above one button labelled CloseButtonText; the task is
    /// complete once the window has closed.
    /// </summary>
    public Task ShowDialogAsync()
    {
        var closeButton = new System.Windows.Controls.Button
        {
            Content = CloseButtonText,
            IsDefault = true,
            IsCancel = true,
            MinWidth = 80,
            Padding = new Thickness(12, 5, 12, 5),
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 16, 0, 0),
        };
        closeButton.Click += (_, _) => Close();

        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(Content is string text
            ? new System.Windows.Controls.TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }
            : new ContentPresenter { Content = Content });
        panel.Children.Add(closeButton);
        Content = panel;

        ShowDialog();
        return Task.CompletedTask;
    }
}
