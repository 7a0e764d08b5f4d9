/*
 * Shows a modal window that preselects a plugin's reload method and custom command from the
 * constructor arguments, then exposes the user's edits through result properties. Callers read
 * MethodResult and CustomCommandResult after Save sets DialogResult to true.
 */
using Wpf.Ui.Controls;

namespace ConfigSync
{
	public partial class PluginReloadSettingsDialog : FluentWindow
	{
		public PluginReloadSettingsDialog(
			string pluginName,
			PluginReloadMethodType method,
			string customCommand)
		{
			InitializeComponent();

			PluginNameText.Text = pluginName;
			CustomCommandBox.Text = customCommand;

			switch (method)
			{
				case PluginReloadMethodType.UnloadLoad:
					UnloadLoadRadio.IsChecked = true;
					break;

				case PluginReloadMethodType.CustomCommand:
					CustomCommandRadio.IsChecked = true;
					break;

				// Any other enum value is shown as not supported.
				default:
					NotSupportedRadio.IsChecked = true;
					break;
			}
		}

		public PluginReloadMethodType MethodResult =>
			UnloadLoadRadio.IsChecked == true ? PluginReloadMethodType.UnloadLoad :
			CustomCommandRadio.IsChecked == true ? PluginReloadMethodType.CustomCommand :
			PluginReloadMethodType.NotSupported;

		/// <summary>
		/// Trimmed, so "  /reload  " is returned as "/reload".
		/// </summary>
		public string CustomCommandResult => CustomCommandBox.Text.Trim();

		private void Method_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			// Checked can fire before CustomCommandBox is assigned, such as during
			// InitializeComponent.
			if (CustomCommandBox is null) { return; }
			CustomCommandBox.IsEnabled = sender == CustomCommandRadio;
		}

		private void Save_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog and makes that call
			// return true.
			DialogResult = true;
		}
	}
}
