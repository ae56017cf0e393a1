/*
 * Reads the installation directory through RegistryHelper, starts onboard.exe from it, then shuts
 * the application down whether or not the launch worked.
 */
using Onboard.Utils;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Launcher
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			try
			{
				LaunchProcess();
			}
			catch
			{
			}

			// Reached even after an exception, so the launcher never stays running.
			Current.Shutdown();
		}

		private void LaunchProcess()
		{
			string installationDirectory = string.Empty;
			RegistryHelper.GetValue("InstallationDir", out installationDirectory);
			// A null, empty or whitespace directory skips the launch silently.
			if (string.IsNullOrWhiteSpace(installationDirectory))
			{
				return;
			}

			string onboardFile = Path.Combine(installationDirectory, "onboard.exe");

			ProcessStartInfo info = new ProcessStartInfo() { FileName = onboardFile, UseShellExecute = true, WorkingDirectory = installationDirectory };
			Process.Start(info);
		}
	}
}
