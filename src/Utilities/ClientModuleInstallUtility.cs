/*
 * Installs a client module by writing its zip bytes into a folder under the cloud folder named
 * after the module identifier, unpacking it there and removing the zip. Uninstalling kills the
 * module's running processes and then deletes that folder recursively.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using CloudConnector.Domain;

namespace CloudConnector.Utilities
{
    public static class ClientModuleInstallUtility {
        public static void InstallModule(string pathToCloudFolder, Module module, byte[] moduleAsZipFile) {
            try
            {
                // The folder name is the enum name. For Scheduler that is <cloud>\Scheduler, and
                // the zip becomes <cloud>\Scheduler\Scheduler.zip.
                var moduleFolderPath = Path.Combine(pathToCloudFolder, module.Identifier.ToString());

                if (!Directory.Exists(moduleFolderPath))
                {
                    Directory.CreateDirectory(moduleFolderPath);
                }

                var zipFilePath = Path.Combine(moduleFolderPath, module.Identifier + ".zip");
                // A zip left behind by an earlier run is removed before the new bytes are written.
                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }

                File.WriteAllBytes(zipFilePath, moduleAsZipFile);
                ZipUtility.UnpackZipFile(zipFilePath, moduleFolderPath);
                File.Delete(zipFilePath);
            }
            catch (Exception)
            {
                // Failures are shown to the user and not rethrown, so the void caller gets no
                // signal that installation failed.
                MessageBox.Show(GeneralStrings.CouldNotInstallModule, GeneralStrings.Error);
            }
        }

        public static bool UninstallModule(string pathToCloudFolder, ClientModuleIdentifier identifier) {
            var moduleFolderPath = Path.Combine(pathToCloudFolder, identifier.ToString());

            try {
                // Files of running executables cannot be deleted on Windows, so the module's
                // processes are stopped before the folder is removed.
                KillAllRunningProcesses(identifier);

                if (Directory.Exists(moduleFolderPath))
                    Directory.Delete(moduleFolderPath, true);
                // An absent folder also counts as a successful uninstall.
                return true;
            }
            catch (Exception ex) {
                EDTracing.TraceError("Could not uninstall module with identifier {0}: {1}", identifier.ToString(), ex);

                return false;
            }
        }

        private static void KillAllRunningProcesses(ClientModuleIdentifier identifier) {
            try
            {
                var processName = identifier.ToString();
                var processesByName = Process.GetProcessesByName(processName);
                foreach (var process in processesByName)
                {
                    // Only processes with exactly the identifier's name, whose main module path
                    // contains "QuataRen", are killed. Any exception, including one from reading
                    // MainModule, ends the whole loop and is only traced.
                    if (process.ProcessName == identifier.ToString()
                        && process.MainModule != null
                        && process.MainModule.FileName.Contains("QuataRen"))
                        process.Kill();
                }
            }
            catch (Exception e)
            {
                EDTracing.TraceError("Could not kill process: {0}", e);
            }
        }
    }
}
