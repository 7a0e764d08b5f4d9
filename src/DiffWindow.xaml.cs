using System.Text.Json;
using System.Windows;
using Wpf.Ui.Controls;

namespace ConfigSync;

/// <summary>
/// Shows a backup (original side) against the current file (modified side) in Monaco's read-only
/// diff editor, hosted in WebView2. Needs Windows' WebView2 runtime and a network connection for the
/// editor's scripts.
/// </summary>
public partial class DiffWindow : FluentWindow
{
    private const string MonacoBaseUrl = "https://cdn.jsdelivr.net/npm/monaco-editor@" + BuildInfo.MonacoVersion + "/min/vs";

    public DiffWindow(string title, string originalText, string modifiedText, string language)
    {
        InitializeComponent();
        Title = title;
        Loaded += async (_, _) =>
        {
            try
            {
                await DiffView.EnsureCoreWebView2Async();
                DiffView.NavigateToString(BuildPage(originalText, modifiedText, language));
            }
            catch (Exception ex)
            {
                var box = new Wpf.Ui.Controls.MessageBox { Owner = this, Title = "Diff", Content = "Could not start the diff view (it needs the WebView2 runtime).\n\n" + ex.Message, CloseButtonText = "OK" };
                await box.ShowDialogAsync();
                Close();
            }
        };
    }

    /// <summary>
    /// The texts and language go into the script JSON-encoded; the serializer escapes &lt; and &gt;, so
    /// no text can close the script element.
    /// </summary>
    private static string BuildPage(string originalText, string modifiedText, string language) => $$"""
        <!DOCTYPE html>
        <html>
        <head>
        <meta charset="utf-8">
        <style>html, body, #diff { margin: 0; width: 100%; height: 100%; overflow: hidden; }</style>
        </head>
        <body>
        <div id="diff"></div>
        <script src="{{MonacoBaseUrl}}/loader.js"></script>
        <script>
        require.config({ paths: { vs: '{{MonacoBaseUrl}}' } });
        require(['vs/editor/editor.main'], function () {
            var language = {{JsonSerializer.Serialize(language)}};
            var editor = monaco.editor.createDiffEditor(document.getElementById('diff'), {
                readOnly: true,
                originalEditable: false,
                automaticLayout: true
            });
            editor.setModel({
                original: monaco.editor.createModel({{JsonSerializer.Serialize(originalText)}}, language),
                modified: monaco.editor.createModel({{JsonSerializer.Serialize(modifiedText)}}, language)
            });
        });
        </script>
        </body>
        </html>
        """;
}
