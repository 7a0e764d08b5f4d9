using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigSync.Rcon;

/// <summary>
/// Adapter that presents an existing <see cref="MainWindow.ConfigSyncViewModel.ServerItem"/>
/// in the RCON tools window's multi-select lists.
/// </summary>
internal partial class ServerSelectionItem : ObservableObject
{
    /// <summary>
    /// Selection state lives here rather than on the shared server item, so ticking a box does not
    /// change the main window's data.
    /// </summary>
    [ObservableProperty]
    private bool isChecked;

    public ServerSelectionItem(MainWindow.ConfigSyncViewModel.ServerItem server)
    {
        Server = server;
    }

    public MainWindow.ConfigSyncViewModel.ServerItem Server { get; }

    public string Name => Server.Name;

    /// <summary>True when this server has enough RCON details configured to try a connection.</summary>
    public bool HasRconCredentials => Server.HasRconCredentials;

    /// <summary>
    /// Built again on every call from the server's current RCON fields.
    /// </summary>
    public RconEndpoint ToEndpoint() => new(Server.RconHost, Server.RconPort, Server.RconEncryptedPasswordBase64);
}
