/*
 * Drives MainViewModel against the temporary cloud and desktop folders set up by CloudFolderTest.
 * It covers deleting the cloud folder, launching a module that has no executable, writing and
 * deleting desktop shortcuts, keeping the certificate folder while a project shortcut exists, and
 * registering the payment terminal manager in the per-user Run key. Shortcuts are written and read
 * back through the WshShell stub, so their properties can be checked as text.
 */
using System.IO;
using System.Linq;
using CloudConnector.Domain;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using Xunit;

namespace CloudConnector.Tests
{
    public class MainViewModelTests : CloudFolderTest
    {
        private readonly MainViewModel viewModel = new MainViewModel();

        private string CertificateFolder
        {
            get { return Path.Combine(CloudFolder, "QuataRenCertificate"); }
        }

        [Fact]
        public void DeleteCloudFolderRemovesTheFolderAndTheModules()
        {
            Directory.CreateDirectory(Path.Combine(CloudFolder, "QuataRenY", "QuataRenY36"));
            // The module list is filled by hand, and DeleteCloudFolder has to empty it as well as
            // remove the folder.
            viewModel.Modules.Add(new Module { Identifier = ClientModuleIdentifier.QuataRenY, Version = "36" });

            Assert.True(viewModel.DeleteCloudFolder());

            Assert.False(Directory.Exists(CloudFolder));
            Assert.Empty(viewModel.Modules);
        }

        [Fact]
        public void LaunchModuleFailsWhenTheExecutableIsMissing()
        {
            Directory.CreateDirectory(Path.Combine(CloudFolder, "Scheduler", "Scheduler36"));

            // Only the version folder exists, not the executable inside it, so the launch returns
            // false.
            Assert.False(viewModel.LaunchModule(ClientModuleIdentifier.Scheduler));
        }

        [Fact]
        public void CreateDesktopShortCutsWritesOneCloudShortcutPerModule()
        {
            // With no modules, no shortcut is written and the call returns false.
            Assert.False(viewModel.CreateDesktopShortCuts());

            // The Scheduler's name comes from GeneralStrings, which Mono cannot read: the assembly's ThemeInfo attribute needs WPF.
            viewModel.Modules.Add(new Module { Identifier = ClientModuleIdentifier.QuataRenY, Version = "36" });
            viewModel.Modules.Add(new Module { Identifier = ClientModuleIdentifier.CloudPaymentTerminalManager, Version = "36" });

            Assert.True(viewModel.CreateDesktopShortCuts());

            var cloudConnectorFolder = Path.Combine(CloudFolder, "CloudConnector");
            var shortcuts = Directory.GetFiles(DesktopFolder).Select(Path.GetFileName).OrderBy(n => n);
            // Each module gets one shortcut named after it plus " Cloud.lnk"; the names are sorted
            // so the comparison does not depend on directory order.
            Assert.Equal(new[] { "CloudPaymentTerminalManager Cloud.lnk", "QuataRenY Cloud.lnk" }, shortcuts);
            var shortcut = (IWshShortcut) new WshShell().CreateShortcut(Path.Combine(DesktopFolder, "QuataRenY Cloud.lnk"));
            // Every shortcut starts CloudConnector.exe in its own folder, and the argument "Start"
            // plus the module name selects the module to run.
            Assert.Equal("StartQuataRenY", shortcut.Arguments);
            Assert.Equal(Path.Combine(cloudConnectorFolder, "CloudConnector.exe"), shortcut.TargetPath);
            Assert.Equal(cloudConnectorFolder, shortcut.WorkingDirectory);
        }

        [Fact]
        public void CertificateFolderStaysWhileAProjectShortcutIsOnTheDesktop()
        {
            Directory.CreateDirectory(CertificateFolder);
            // Only the shortcut with the project's name and description is deleted later; the
            // other desktop file has to survive.
            var projectShortcut = WriteShortcut("QuataRenY Cloud.lnk", "QuataRen Cloud Client Shortcut");
            var otherShortcut = WriteShortcut("Other.lnk", "Other Shortcut");

            viewModel.DeleteCertificateIfNecessary();
            // The certificate folder survives while the project shortcut is on the desktop, and
            // goes once DeleteDesktopShortCuts has removed that shortcut.
            Assert.True(Directory.Exists(CertificateFolder));

            Assert.True(viewModel.DeleteDesktopShortCuts());
            Assert.False(System.IO.File.Exists(projectShortcut));
            Assert.True(System.IO.File.Exists(otherShortcut));

            viewModel.DeleteCertificateIfNecessary();
            Assert.False(Directory.Exists(CertificateFolder));
        }

        [Fact]
        public void PaymentTerminalManagerIsPutIntoTheRunKey()
        {
            using (var runKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                // The value is removed first so the test starts without it; with false, a missing
                // value does not throw.
                runKey.DeleteValue("CloudPaymentTerminalManager", false);
            }

            viewModel.CopyPaymentTerminalMangerIntoAutoStart();

            // Mono drops the values of a key handle once another handle of the same key is closed, so the value is read through a new one.
            using (var runKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                // The executable path is quoted so that spaces in it survive, and the module's
                // Start switch follows it.
                Assert.Equal("\"" + Path.Combine(CloudFolder, "CloudConnector", "CloudConnector.exe") + "\" StartCloudPaymentTerminalManager", runKey.GetValue("CloudPaymentTerminalManager"));
            }
        }

        /// <summary>
        /// Writes a shortcut that has only a Description set, which the stub saves as text lines.
        /// </summary>
        private static string WriteShortcut(string name, string description)
        {
            var path = Path.Combine(DesktopFolder, name);
            var shortcut = (IWshShortcut) new WshShell().CreateShortcut(path);
            shortcut.Description = description;
            shortcut.Save();
            return path;
        }
    }
}
