using ConfigSync.Rcon;
using Wpf.Ui.Controls;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace ConfigSync;

public partial class ServerDialog
{
    private readonly string? _existingEncryptedPasswordBase64;

    /// <summary>
    /// Once a path is entered, the name always comes from its last folder and whatever was typed in
    /// the name box is ignored.
    /// </summary>
    public string ServerName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(ServerPath))
            {
                // Path.GetFullPath can throw on a malformed path; Save_Click checks the path
                // before this getter's result is used.
                return new DirectoryInfo(Path.GetFullPath(ServerPath)).Name;
            }

            return NameBox.Text.Trim();
        }
    }

    public string ServerPath => PathBox.Text.Trim();

    /// <summary>Gets the entered RCON host (may be empty).</summary>
    public string RconHostResult => RconHostBox.Text.Trim();

    /// <summary>Gets the entered RCON port (0 when empty or invalid).</summary>
    public int RconPortResult => int.TryParse(RconPortBox.Text.Trim(), out var port) ? port : 0;

    /// <summary>
    /// Gets a value indicating whether the user left the RCON password field blank (meaning: keep existing).
    /// </summary>
    public bool KeepExistingRconPassword { get; private set; }

    /// <summary>
    /// Gets the entered RCON password as an encrypted, Base64-encoded blob, or <see langword="null"/>
    /// if the user left the field blank (paired with <see cref="KeepExistingRconPassword"/>).
    /// </summary>
    public string? RconEncryptedPasswordResult { get; private set; }

    public ServerDialog(
        string? name = null,
        string? path = null,
        string? rconHost = null,
        int rconPort = 0,
        string? existingRconEncryptedPasswordBase64 = null)
    {
        InitializeComponent();
        NameBox.Text = name ?? string.Empty;
        PathBox.Text = path ?? string.Empty;
        _existingEncryptedPasswordBase64 = existingRconEncryptedPasswordBase64;

        RconHostBox.Text = rconHost ?? string.Empty;
        // An unset or non-positive port shows 27020, so a new server starts with that port filled
        // in.
        RconPortBox.Text = (rconPort > 0 ? rconPort : 27020).ToString();
        // The hint only shows when no password is stored yet; with a stored one, the field is
        // simply left blank.
        if (string.IsNullOrEmpty(existingRconEncryptedPasswordBase64))
        {
            RconPasswordHintText.Text = "RCON password is stored encrypted with Windows DPAPI.";
        }

        NameBox.Focus();
        NameBox.SelectAll();
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog
        {
            Title = "Select the server directory",
            Multiselect = false
        };

        if (Directory.Exists(ServerPath))
        {
            dialog.InitialDirectory = ServerPath;
        }

        if (dialog.ShowDialog(this) == true)
        {
            PathBox.Text = dialog.FolderName;
            // Picking a folder also overwrites the name box with that folder's name.
            NameBox.Text = new DirectoryInfo(dialog.FolderName).Name;
        }
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(ServerPath))
        {
            await ShowMessageAsync("Enter or select a server directory.", "Missing directory");
            PathBox.Focus();
            return;
        }

        try
        {
            var fullPath = Path.GetFullPath(ServerPath);
            // Runs GetFullPath so an invalid path is caught here and not later in ServerName.
            NameBox.Text = new DirectoryInfo(fullPath).Name;
        }
        catch (Exception)
        {
            await ShowMessageAsync("The server directory path is invalid.", "Invalid directory");
            PathBox.Focus();
            return;
        }

        // When an RCON host is given, the port must be valid.
        if (!string.IsNullOrWhiteSpace(RconHostBox.Text))
        {
            // A port is only checked when a host is given; without a host any port text is
            // accepted, and an unparsable one becomes 0.
            if (RconPortResult <= 0 || RconPortResult > 65535)
            {
                await ShowMessageAsync("Enter a valid RCON port (1-65535).", "Invalid RCON port");
                RconPortBox.Focus();
                return;
            }
        }

        var typedPassword = RconPasswordBox.Password;
        if (!string.IsNullOrEmpty(typedPassword))
        {
            KeepExistingRconPassword = false;
            // Only the encrypted form leaves the dialog; the plain password stays in the
            // PasswordBox.
            RconEncryptedPasswordResult = PasswordProtector.Protect(typedPassword);
        }
        else
        {
            // Blank password = keep whatever the server already has stored.
            KeepExistingRconPassword = true;
            RconEncryptedPasswordResult = null;
        }

        // Setting DialogResult closes the window, so it must come after every check and after the
        // result properties are set.
        DialogResult = true;
    }

    private async void TestRconConnection_Click(object sender, RoutedEventArgs e)
    {
        var host = RconHostBox.Text.Trim();
        var port = RconPortResult;
        if (string.IsNullOrWhiteSpace(host) || port <= 0)
        {
            SetRconStatus("Enter a valid RCON host and port before testing.", success: false);
            return;
        }

        // Use the newly-typed password when present; otherwise fall back to the saved encrypted password.
        string passwordPlain;
        var typed = RconPasswordBox.Password;
        if (!string.IsNullOrEmpty(typed))
        {
            passwordPlain = typed;
        }
        else if (!string.IsNullOrEmpty(_existingEncryptedPasswordBase64))
        {
            try
            {
                // The stored blob may not decrypt (for example under another Windows account), so
                // the failure is shown inline, not thrown.
                passwordPlain = PasswordProtector.Unprotect(_existingEncryptedPasswordBase64);
            }
            catch (Exception ex)
            {
                SetRconStatus($"Could not decrypt the stored password: {ex.Message}", success: false);
                return;
            }
        }
        else
        {
            SetRconStatus("Enter the RCON password.", success: false);
            return;
        }

        SetRconStatus("Testing connection...", null);
        // The endpoint holds the password encrypted, so a plain or decrypted password is encrypted
        // again before the test.
        var endpoint = new RconEndpoint(host, port, PasswordProtector.Protect(passwordPlain));
        // No cancellation token is passed, so the test runs until the service itself finishes or
        // times out.
        var result = await RconReloadService.TestConnectionAsync(endpoint, CancellationToken.None);
        SetRconStatus(result.Message, result.IsSuccess);
    }

    /// <summary>
    /// Sets the inline RCON status text under the password field. Pass <see langword="null"/> as success
    /// to leave the color neutral (used while a test is in progress).
    /// </summary>
    private void SetRconStatus(string message, bool? success)
    {
        RconStatusText.Text = message;
        RconStatusText.Foreground = success is null
            ? new SolidColorBrush(Colors.LightGray)
            : success.Value
                ? new SolidColorBrush(Color.FromRgb(76, 175, 80))
                : new SolidColorBrush(Color.FromRgb(229, 91, 91));
    }

    private async Task ShowMessageAsync(string message, string title)
    {
        var box = new Wpf.Ui.Controls.MessageBox { Owner = this, Title = title, Content = message, CloseButtonText = "OK" };
        await box.ShowDialogAsync();
    }
}
