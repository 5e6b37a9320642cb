/*
 * Keeps the locally installed client modules and the connector executable in step with the cloud
 * update service. Both update paths first read the branch user name and server URL from the client
 * certificate. They then ask a CloudUpdateServiceAdapter, disposed after each call, for the latest
 * build of a module. Installed versions are read from the folder layout: one folder per module
 * under the cloud folder, holding version subfolders. UpdateClientModules walks the modules from
 * GetNormalClientModuleIdentifiers, removing each old version before installing the new one.
 * ExecuteSelfUpdateIfNecessary swaps the running executable and restarts the process.
 */
using CloudConnector.Adapters;
using CloudConnector.Domain;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace CloudConnector.Utilities
{
	public static class ClientModuleUpdateUtility
	{
		/// <summary>
		/// GetClientVersionNumber returns this when a module has no folder or no version subfolder,
		/// so it is also what gets sent as the current version of a missing module.
		/// </summary>
		public const string ModuleNotInstalledVersionNumber = "0.0.0.0";

		/// <summary>
		/// Returns the modules left installed, with their versions, for display. A null download
		/// leaves the module at its current version. A download with an empty version string
		/// uninstalls the module and leaves it out of the list.
		/// </summary>
		public static List<Module> UpdateClientModules(string pathToClientCertificate, string pathToCloudFolder)
		{
			List<Module> installedModules = new List<Module>();
			List<ClientModuleIdentifier> normalClientModuleIdentifiers = GetNormalClientModuleIdentifiers();

			Tuple<string, string> branchUserNameAndUpdateServerUrl = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(pathToClientCertificate);
			string branchUserName = branchUserNameAndUpdateServerUrl.Item1;
			string cloudServerUrl = branchUserNameAndUpdateServerUrl.Item2;

			foreach (ClientModuleIdentifier identifier in normalClientModuleIdentifiers)
			{
				string versionNumber = GetClientVersionNumber(identifier, pathToCloudFolder);

				Tuple<byte[], string> downloadedLatestVersion = null;
				using (CloudUpdateServiceAdapter service = new CloudUpdateServiceAdapter(cloudServerUrl))
				{
					// The operating system bitness is passed so the service can choose a 32-bit or
					// 64-bit build.
					downloadedLatestVersion = service.DownloadLatestVersion(branchUserName, identifier.ToString(), versionNumber, Environment.Is64BitOperatingSystem);
				}

				if (downloadedLatestVersion == null && identifier != ClientModuleIdentifier.CloudPaymentTerminalManager)
				{
                    installedModules.Add(new Module { IsInstalled = true, Description = string.Format(GeneralStrings.VersionWithNumber, versionNumber), Identifier = identifier, Version = versionNumber });
					continue;
				}
                else if (string.IsNullOrEmpty(downloadedLatestVersion.Item2))
                {
                    ClientModuleInstallUtility.UninstallModule(pathToCloudFolder, identifier);
                    continue;
                }

				string newVersionNumber = downloadedLatestVersion.Item2;
				Module installedModule = new Module { Version = newVersionNumber, Identifier = identifier, IsInstalled = true, Description = string.Format(GeneralStrings.VersionWithNumber, newVersionNumber) };

				if (identifier != ClientModuleIdentifier.CloudPaymentTerminalManager)
				{
					installedModules.Add(installedModule);
				}

				// The new build is installed only if the old one was removed first; on failure the
				// user is told, but the module stays in the returned list with the new version.
				if (ClientModuleInstallUtility.UninstallModule(pathToCloudFolder, identifier))
				{
					ClientModuleInstallUtility.InstallModule(pathToCloudFolder, installedModule, downloadedLatestVersion.Item1);
				}
				else
				{
					MessageBox.Show(GeneralStrings.CouldNotInstallModule, GeneralStrings.Error);
				}
			}

			return installedModules;
		}

		/// <summary>
		/// Returns the version string when the service sends a version but no bytes. Every other
		/// outcome returns null, including a successful replacement, after which the application is
		/// shutting down.
		/// </summary>
		public static string ExecuteSelfUpdateIfNecessary(string pathToClientCertificate, string pathToQuataRenCloudFolder)
		{
			Tuple<string, string> branchUserNameAndUpdateServerUrl = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(pathToClientCertificate);
			string branchUserName = branchUserNameAndUpdateServerUrl.Item1;
			string cloudServerUrl = branchUserNameAndUpdateServerUrl.Item2;

			Tuple<byte[], string> downloadedLatestVersion = null;
			using (CloudUpdateServiceAdapter service = new CloudUpdateServiceAdapter(cloudServerUrl))
			{
				// An empty string is sent as the current version instead of reading it from the
				// folders.
				downloadedLatestVersion = service.DownloadLatestVersion(branchUserName, ClientModuleIdentifier.CloudConnector.ToString(), string.Empty, Environment.Is64BitOperatingSystem);
			}

			if (downloadedLatestVersion == null)
			{
				EDTracing.TraceError("Could not get latest version of cloud connector from the update service with url: {0}", cloudServerUrl);
                MessageBox.Show(GeneralStrings.UnrecognizedErrorMessage, GeneralStrings.Error);
				return null;
			}
			else if (downloadedLatestVersion.Item1 == null)
			{
				return downloadedLatestVersion.Item2;
			}

            MessageBox.Show(GeneralStrings.CloudConnectorSelfUpdateMessage, GeneralStrings.Attention);

			byte[] newCloudConnectorExeBytes = downloadedLatestVersion.Item1;
			// For example, this yields <cloud folder>\CloudConnector\CloudConnector.exe.
			string pathToCloudConnectorExe = Path.Combine(pathToQuataRenCloudFolder, ClientModuleIdentifier.CloudConnector.ToString(), string.Format("{0}.exe", ClientModuleIdentifier.CloudConnector.ToString()));
			string runningExePath = Process.GetCurrentProcess().MainModule.FileName;

			// Makes up to 30 attempts 500 ms apart, about 15 seconds, so that killed instances
			// have time to release their files.
			for (int i = 0; i < 30; ++i)
			{
				if (ReplaceCloudConnectorExe(newCloudConnectorExeBytes, pathToCloudConnectorExe, runningExePath))
				{
					return null;
				}
				Thread.Sleep(500);
			}

			MessageBox.Show(GeneralStrings.CouldNotInstallModule, GeneralStrings.Error);

			return null;
		}

		public static bool AtLeastOneClientNeedsUpdate(string currentServerVersionNumber, string pathToQuataRenCloudFolder)
		{
			List<ClientModuleIdentifier> normalClientModuleIdentifiers = GetNormalClientModuleIdentifiers();
			return normalClientModuleIdentifiers.Any(i => GetClientVersionNumber(i, pathToQuataRenCloudFolder) != currentServerVersionNumber);
		}

		public static List<ClientModuleIdentifier> GetNormalClientModuleIdentifiers()
		{
			// Enum.GetValues orders the values by their underlying number, so modules are
			// processed in that order.
			return Enum.GetValues(typeof(ClientModuleIdentifier)).Cast<ClientModuleIdentifier>().Where(i => i != ClientModuleIdentifier.CloudConnector && i != ClientModuleIdentifier.CloudPaymentTerminalManager).ToList();
		}

		/// <summary>
		/// Returns false on any exception so the caller can retry; returns true once a restart has
		/// been attempted, even if Process.Start reported false.
		/// </summary>
		private static bool ReplaceCloudConnectorExe(byte[] newCloudConnectorExeBytes, string pathToCloudConnectorExe, string runningExePath)
		{
			try
			{
				Process currentProcess = Process.GetCurrentProcess();
				// Other running instances are killed to free the executable files, and kill
				// failures are ignored.
				Process[] similarProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
				foreach (Process process in similarProcesses)
				{
					if (process.Id != currentProcess.Id)
					{
						try
						{
							process.Kill();
						}
						catch (Exception) { }
					}
				}

				// When the running executable lives elsewhere, the copy in the cloud folder is
				// overwritten directly. The running file itself is handled by the rename below.
				if (pathToCloudConnectorExe != runningExePath)
				{
					File.Delete(pathToCloudConnectorExe);
					File.WriteAllBytes(pathToCloudConnectorExe, newCloudConnectorExeBytes);
				}

				string runningExePathBackup = string.Format("{0}.bak", runningExePath);
				if (File.Exists(runningExePathBackup))
				{
					File.Delete(runningExePathBackup);
				}

				// A running executable can be renamed but not overwritten, so the old file is
				// moved to .bak and the new bytes are written in its place. Any earlier .bak is
				// deleted first because File.Move fails when the target exists.
				File.Move(runningExePath, runningExePathBackup);
				File.WriteAllBytes(runningExePath, newCloudConnectorExeBytes);
				// The new process receives the current arguments, each wrapped in quotes, without
				// the executable path.
				using (Process quataRenCloudConnectorProcess = new Process { StartInfo = new ProcessStartInfo(runningExePath) { Arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => string.Format("\"{0}\"", a))), UseShellExecute = false } })
				{
					if (quataRenCloudConnectorProcess.Start())
					{
						Application.Current.Shutdown();
					}
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static string GetClientVersionNumber(ClientModuleIdentifier identifier, string pathToQuataRenCloudFolder)
		{
			string pathToModuleFolder = Path.Combine(pathToQuataRenCloudFolder, identifier.ToString());
			if (!Directory.Exists(pathToModuleFolder))
			{
				return ModuleNotInstalledVersionNumber; 
			}

			List<string> versionNumbers = Directory.GetDirectories(pathToModuleFolder).Where(s => s.Contains(identifier.ToString())).Select(Path.GetFileName).Select(s => s.Replace(identifier.ToString(), string.Empty).Trim()).ToList();
			if (!versionNumbers.Any())
			{
				return ModuleNotInstalledVersionNumber;
			}
			if (versionNumbers.Count == 1)
			{
				return versionNumbers.First();
			}

			string highestVersion = versionNumbers.First();
			// The kept value is replaced by s whenever VersionComparer.CompareVersionNumbers(kept,
			// s) is positive.
			versionNumbers.ForEach(s =>
			{
				if (VersionComparer.CompareVersionNumbers(highestVersion, s) > 0)
				{
					highestVersion = s;
				}
			});

			return highestVersion;
		}

        public static bool NeedsCompleteInstallation(string pathToQuataRenCloudFolder)
		{
			// The QuataRenY module alone decides: if it has no installed version, a complete
			// installation is needed.
			return GetClientVersionNumber(ClientModuleIdentifier.QuataRenY, pathToQuataRenCloudFolder) == ModuleNotInstalledVersionNumber;
		}
	}
}
