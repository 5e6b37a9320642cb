/*
 * Tests, on a temporary cloud folder, how module state follows the folder names. A module's
 * version is the number of its highest <Name><Version> subfolder. The complete-installation and
 * update checks depend on which of these folders exist. Unpacking a module zip adds such a folder,
 * and uninstalling removes the module's folder.
 */
using System.IO;
using System.IO.Compression;
using CloudConnector.Domain;
using CloudConnector.Utilities;
using Xunit;

namespace CloudConnector.Tests
{
    public class ClientModuleUtilityTests : CloudFolderTest
    {
        [Fact]
        public void VersionIsTheHighestVersionFolderComparedAsNumbers()
        {
            // With no module folder at all, the version is the not-installed marker.
            Assert.Equal(ClientModuleUpdateUtility.ModuleNotInstalledVersionNumber, ClientModuleUpdateUtility.GetClientVersionNumber(ClientModuleIdentifier.Scheduler, CloudFolder));

            Directory.CreateDirectory(Path.Combine(CloudFolder, "Scheduler", "Scheduler9"));
            // Scheduler10 has to win over Scheduler9, which a plain string comparison would pick
            // because '9' sorts after '1'.
            Directory.CreateDirectory(Path.Combine(CloudFolder, "Scheduler", "Scheduler10"));

            Assert.Equal("10", ClientModuleUpdateUtility.GetClientVersionNumber(ClientModuleIdentifier.Scheduler, CloudFolder));
        }

        [Fact]
        public void UpdateAndCompleteInstallationFollowTheVersionFolders()
        {
            Assert.True(ClientModuleUpdateUtility.NeedsCompleteInstallation(CloudFolder));
            Assert.True(ClientModuleUpdateUtility.AtLeastOneClientNeedsUpdate("36", CloudFolder));

            // One QuataRenY version folder is enough to end the need for a complete installation,
            // but the update check for 36 stays true until the Scheduler also has a 36 folder.
            Directory.CreateDirectory(Path.Combine(CloudFolder, "QuataRenY", "QuataRenY36"));

            Assert.False(ClientModuleUpdateUtility.NeedsCompleteInstallation(CloudFolder));
            Assert.True(ClientModuleUpdateUtility.AtLeastOneClientNeedsUpdate("36", CloudFolder));

            Directory.CreateDirectory(Path.Combine(CloudFolder, "Scheduler", "Scheduler36"));

            Assert.False(ClientModuleUpdateUtility.AtLeastOneClientNeedsUpdate("36", CloudFolder));
        }

        [Fact]
        public void ModuleZipUnpacksIntoTheModuleFolderAndUninstallRemovesIt()
        {
            var moduleFolder = Path.Combine(CloudFolder, "Scheduler");
            Directory.CreateDirectory(moduleFolder);
            var zipFilePath = Path.Combine(moduleFolder, "Scheduler.zip");
            // The zip entry sits under a version folder, so unpacking it into the module folder
            // creates Scheduler37 with its exe inside.
            using (var zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("Scheduler37/Scheduler.exe").Open()))
            {
                writer.Write("exe");
            }

            ZipUtility.UnpackZipFile(zipFilePath, moduleFolder);

            Assert.True(File.Exists(Path.Combine(moduleFolder, "Scheduler37", "Scheduler.exe")));
            Assert.Equal("37", ClientModuleUpdateUtility.GetClientVersionNumber(ClientModuleIdentifier.Scheduler, CloudFolder));

            Assert.True(ClientModuleInstallUtility.UninstallModule(CloudFolder, ClientModuleIdentifier.Scheduler));
            Assert.False(Directory.Exists(moduleFolder));
            // Uninstalling a module whose folder is already gone still returns true.
            Assert.True(ClientModuleInstallUtility.UninstallModule(CloudFolder, ClientModuleIdentifier.Scheduler));
        }
    }
}
