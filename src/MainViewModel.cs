/*
 * Manages a per-user install of cloud client modules under the QuataRenCloud folder in
 * LocalApplicationData: it obtains a client certificate, updates modules, launches module
 * executables with server arguments, and creates or removes desktop shortcuts and an autostart
 * entry. Every path is recomputed on each call from that folder. The certificate sits in its
 * QuataRenCertificate subfolder, and the copied connector executable and Partners.txt sit in its
 * CloudConnector subfolder. The only instance state is Modules, which
 * UpdateClientModulesIfNecessary fills and CreateDesktopShortCuts needs: the latter returns false
 * while Modules is empty. Shortcuts all target the copied connector executable and are found again
 * only by their description text. Most public methods catch exceptions, trace them, and report
 * failure as false, null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using CloudConnector.Adapters;
using CloudConnector.Controls;
using CloudConnector.Domain;
using CloudConnector.Utilities;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace CloudConnector {

    /// <summary>
    /// Modules is the only per-instance data; the other members recompute what they need from the
    /// file system, the registry or the update utilities on each call.
    /// </summary>
    public class MainViewModel {
        #region Fields

        /// <summary>
        /// This exact text is written into every shortcut's Description and is the only thing
        /// GetQuataRenCloudDesktopShortCuts matches on, so changing it stops existing shortcuts
        /// from being found or deleted.
        /// </summary>
        private const string QuataRenCloudShortCutsDescription = "QuataRen Cloud Client Shortcut";

        #endregion

        /// <summary>
        /// UpdateClientModulesIfNecessary adds entries here, DeleteCloudFolder clears it, and
        /// CreateDesktopShortCuts makes one or more shortcuts per entry.
        /// </summary>
        public ObservableCollection<Module> Modules { get; set; }

        public MainViewModel() {
            Modules = new ObservableCollection<Module>();
        }

        /// <summary>
        /// Returns false when the self-update yields no server version or when anything throws.
        /// Entries are appended to Modules without clearing it first.
        /// </summary>
        public bool UpdateClientModulesIfNecessary() {
            try {
                // The folder must exist before the self-update, which is given it as its target.
                var pathToCloudFolder = GetPathToQuataRenCloudFolder();
                if ( !Directory.Exists( pathToCloudFolder ) ) {
                    Directory.CreateDirectory( pathToCloudFolder );
                }
                var pathToClientCertificate = GetPathToClientCertificate();
                var currentServerVersionNumber = ClientModuleUpdateUtility.ExecuteSelfUpdateIfNecessary( pathToClientCertificate, pathToCloudFolder );
                // A null or empty version from the self-update is the signal to stop without
                // touching Modules.
                if ( string.IsNullOrEmpty( currentServerVersionNumber ) ) {
                    return false;
                }
                if ( !ClientModuleUpdateUtility.AtLeastOneClientNeedsUpdate( currentServerVersionNumber, pathToCloudFolder ) ) {
                    // With nothing to update, each normal module is listed as installed at the
                    // server version, with no download.
                    ClientModuleUpdateUtility.GetNormalClientModuleIdentifiers().ForEach(i => Modules.Add(new Module { IsInstalled = true, Description = string.Format(GeneralStrings.VersionWithNumber, currentServerVersionNumber), Identifier = i, Version = currentServerVersionNumber }));
                    return true;
                }
                // The dialog text depends on whether a full installation is needed or only an
                // update; the update starts after the dialog is shown.
                EDMessageBox.Show( ClientModuleUpdateUtility.NeedsCompleteInstallation( pathToCloudFolder ) ? GeneralStrings.CloudIsInstalledMessage : GeneralStrings.UpdateAvailableMessage,
                                    GeneralStrings.Attention,
                                    GeneralStrings.Continue );
                var updatedModules = ClientModuleUpdateUtility.UpdateClientModules(pathToClientCertificate, pathToCloudFolder);
                updatedModules.ForEach(m => Modules.Add(m));
                return true;
            } catch ( Exception ex ) {
                EDTracing.TraceError( "Error while updating client modules: {0}", ex );
                EDMessageBox.Show( GeneralStrings.UnrecognizedErrorMessage, GeneralStrings.Error, GeneralStrings.Ok );
                return false;
            }

        }

        /// <summary>
        /// A certificate that exists and can be refreshed is enough to return true. In that case
        /// the connector copy is not checked.
        /// </summary>
        public bool Login() {
            try {
                var pathToClientCertificate = GetPathToClientCertificate();
                // A missing certificate short-circuits before the refresh call, so that call never
                // receives null.
                if ( pathToClientCertificate == null || !ClientCertificateUtility.UpdateClientCertificateIfPossible(pathToClientCertificate) ) {
                    if ( ThreeFactorAuthenticationUtility.DownloadCertificate( GetPathToClientCertificateFolder() ) ) {
                        // Due to updater update issues it is unfortunately necessary to not only copy CloudConnector.exe to QuataRen Cloud folder, but also after every major change to CloudConnector.
                        // Otherwise the AppCast version can change but the installed CloudConnector.exe (which is downloaded at first installation) wont contain what is necessary
                        // to update the ade that is installed on the users system!
                        CopyCloudConnectorExeToQuataRenCloudFolderIfNecessary();
                        return true;
                    }
                    return false;
                }
                return true;
            }
            catch (Exception e) {
                EDTracing.TraceError("Error while login: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the certificate folder is missing or holds no
        /// CloudClientCertificate*.pfx file; otherwise it returns the first match GetFiles reports.
        /// </summary>
        private static string GetPathToClientCertificate() {
            var pathToClientCertificate = GetPathToClientCertificateFolder();
            if ( !Directory.Exists( pathToClientCertificate ) ) {
                return null;
            }
            var pathToPfxFiles = Directory.GetFiles(pathToClientCertificate, "CloudClientCertificate*.pfx");
            if ( pathToPfxFiles.Length == 0 ) {
                return null;
            }
            return pathToPfxFiles.First();
        }

        private static string GetPathToClientCertificateFolder() {
            return Path.Combine(GetPathToQuataRenCloudFolder(), "QuataRenCertificate");
        }

        /// <summary>
        /// Public and static so that other code can reach the same root folder that every path in
        /// this class is built from.
        /// </summary>
        public static string GetPathToQuataRenCloudFolder() {
            return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "QuataRenCloud" );
        }

        /// <summary>
        /// Launches Module with full client rights.
        /// </summary>
        /// <returns>True if process could be successfully started, false otherwise.</returns>
        public bool LaunchModule( ClientModuleIdentifier identifier, string additionalCmdArgs = null ) {
            try {
                // Returns false, without throwing, if the executable is missing, the middleware
                // ports are unavailable, or any step throws.
                var pathToCloudFolder = GetPathToQuataRenCloudFolder();
                // Path to executable is for example: %localappdata%\QuataRenCloud\QuataRenY36\QuataRenY36\QuataRenY.exe
                var versionNumber = ClientModuleUpdateUtility.GetClientVersionNumber(identifier, pathToCloudFolder);
                // For identifier QuataRenY with version 36, the third Combine part is
                // "QuataRenY36\QuataRenY.exe", so the result is <cloud
                // folder>\QuataRenY\QuataRenY36\QuataRenY.exe.
                var pathToExecutable = Path.Combine( pathToCloudFolder, identifier.ToString(), string.Format( "{0}{1}\\{2}.exe", identifier.ToString(), versionNumber, identifier.ToString() ) );
                if ( !File.Exists( pathToExecutable ) ) {
                    EDTracing.TraceError( "Could not find path to executable at {0}", pathToExecutable );
                    return false;
                }
                var pathToClientCertificate = GetPathToClientCertificate();
                // Item1 is the branch user name and Item2 the cloud server URL. The user name also
                // gives the branch name and the cloud instance number used below.
                var branchUserNameAndCloudServerUrl = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(pathToClientCertificate);
                var branchName = FindUpdateServiceUtility.GetBranchNameFromUserName( branchUserNameAndCloudServerUrl.Item1 );
                string cloudServerUrl = branchUserNameAndCloudServerUrl.Item2;
                Tuple<int,int> tcpPorts;
                // The adapter is disposed as soon as the ports are read; only the tuple is kept
                // for the arguments.
                using ( var cloudUpdateAdapter = new CloudUpdateServiceAdapter( cloudServerUrl ) ) {
                    tcpPorts = cloudUpdateAdapter.GetMiddlewarePorts(branchUserNameAndCloudServerUrl.Item1);
                }
                if (tcpPorts == null) {
                    EDTracing.TraceError("Could not get middleware port from cloud server url: {0} for branch {1}", cloudServerUrl, branchName);
                    return false;
                }
                var sb = new StringBuilder();
                // Builds, for example, " -s <url> -mp <port1> -pp <port2> -b <branch> -c". Any
                // extra arguments follow after one space.
                sb.Append(" -s ").Append(cloudServerUrl).Append(" -mp ").Append(tcpPorts.Item1).Append(" -pp ").Append(tcpPorts.Item2).Append(" -b ").Append(branchName).Append(" -c");
                if (!string.IsNullOrWhiteSpace(additionalCmdArgs)) {
                    sb.Append(" ").Append(additionalCmdArgs);
                }
                // A missing instance number defaults to -1, so only an explicit instance number of
                // 0 sets this flag.
                var isTrainingUserOneInCloud = FindUpdateServiceUtility.GetCloudInstanceNumberFromUserName(branchUserNameAndCloudServerUrl.Item1).GetValueOrDefault(-1) == 0;
                if (identifier == ClientModuleIdentifier.QuataRenY & isTrainingUserOneInCloud) {
                    sb.Append(" -pat 000100");
                }
                // Disposing the Process object only releases this side's handle. The started
                // module keeps running, and the return value is Start's result.
                using ( var p = new Process() ) {
                    p.StartInfo = new ProcessStartInfo( pathToExecutable ) { Arguments = sb.ToString(), UseShellExecute = false };
                    return p.Start();
                }
            } catch ( Exception e ) {
                EDTracing.TraceError( "Error while launching module: {0}, Exception: {1}", identifier.ToString(), e );
            }
            return false;
        }

        /// <summary>
        /// The certificate folder is inside the cloud folder, so this also deletes the certificate.
        /// Modules is cleared only when the delete succeeds; on failure it is left unchanged and
        /// false is returned.
        /// </summary>
        public bool DeleteCloudFolder() {
            try {
                var pathToCloudFolder = GetPathToQuataRenCloudFolder();
                if (Directory.Exists(pathToCloudFolder)) {
                    Directory.Delete(pathToCloudFolder, true);
                }
                Modules.Clear();
            }
            catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Errors here are traced and swallowed, so callers such as Login still report success when
        /// the copy fails.
        /// </summary>
        public static void CopyCloudConnectorExeToQuataRenCloudFolderIfNecessary() {
            try {
                var pathToCloudFolder = GetPathToQuataRenCloudFolder();
                var pathToCloudConnectorFolder = Path.Combine( pathToCloudFolder, "CloudConnector" );
                if ( !Directory.Exists( pathToCloudConnectorFolder ) ) {
                    Directory.CreateDirectory( pathToCloudConnectorFolder );
                }
                var destinationPath = Path.Combine( pathToCloudConnectorFolder, "CloudConnector.exe" );
                // Copy to ensure cloudconnector has the right version (first installation cloud connector could be older version than update process has)!
                // Therefore always taking CloudConnector from QuataRen Cloud folder.
                // There are though OSX issues with an 'always copy' solution. Therefore copying files only if necessary..
                if ( !File.Exists( destinationPath ) || Process.GetCurrentProcess().MainModule.FileName != destinationPath ) {
                    File.Copy(Process.GetCurrentProcess().MainModule.FileName, destinationPath, true);
                }
            } catch ( Exception e ) {
                EDTracing.TraceError( "Error while copying cloud connector exe to quataren cloud folder: {0}", e );
            }
        }

        /// <summary>
        /// Conservative approach: QuataRen Cloud Desktop shortcuts have the description 'QuataRen Cloud Client Shortcut'. We do not know the exact name of any shortcut
        /// as the partner names can change over time and we don't know which partners where already installed..
        /// </summary>
        public List<string> GetQuataRenCloudDesktopShortCuts() {
            try {
                // Only the current user's desktop folder is searched, so shortcuts on a shared
                // desktop are not found.
                var desktopFiles = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "*.lnk");
                // A new shell object opens each .lnk file. Any failure while reading one discards
                // the whole result and returns an empty list.
                return desktopFiles.Where(s => {
                    WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshShortcut shortCut = (IWshShortcut) shell.CreateShortcut(s);
                    return shortCut.Description == QuataRenCloudShortCutsDescription;
                }).ToList();
            } catch ( Exception e ) {
                EDTracing.TraceError( "Error getting shortcuts from users desktop: {0}", e );
                return new List<string>();
            }
        }

        public bool DeleteDesktopShortCuts() {
            try {
                // Deletion stops at the first file that cannot be deleted. Files already deleted
                // stay deleted and the method returns false.
                GetQuataRenCloudDesktopShortCuts().ForEach(File.Delete);
                return true;
            }
            catch (Exception e) {
                EDTracing.TraceError("Could not delete quataren cloud desktop short cuts: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Creates Desktop Icons, one per module and partner written to the partners txt file.
        /// </summary>
        public bool CreateDesktopShortCuts() {
            // Without modules there is nothing to make shortcuts for, so QuataRenY is not launched
            // at all.
            if ( !Modules.Any() ) {
                return false;
            }
            var pathToCloudConnectorFolder = Path.Combine(GetPathToQuataRenCloudFolder(), ClientModuleIdentifier.CloudConnector.ToString());
            try {
                // The old Partners.txt is removed first so the wait below can only be ended by a
                // file written by this launch.
                File.Delete(GetPathToPartnersTxtFile(pathToCloudConnectorFolder));
            } catch ( Exception e ) {
                EDTracing.TraceError( "Could not delete partners txt file: {0}", e );
            }
            // Launches QuataRenY with a flag so that it writes Partners.txt into the connector
            // folder. The launch result is ignored, and a failed launch ends in the timeout path
            // below.
            LaunchModule(ClientModuleIdentifier.QuataRenY, "-WriteCloudPartnersToCloudConnectorFolder");
            // Blocks the calling thread for up to about 10 seconds, polling every 100 ms.
            WaitUntilPartnersTxtFileIsWrittenByQuataRenY( pathToCloudConnectorFolder, TimeSpan.FromSeconds( 10 ) );
            // null (file missing or a line unparsable) gives one partner-less shortcut per module.
            // An empty list gives no shortcuts, yet the method still returns true.
            var partners = ReadPartnersFromTextFile(pathToCloudConnectorFolder);
            foreach ( var m in Modules ) {
                try {
                    if (partners == null) {
                        CreateDesktopShortCut(m, pathToCloudConnectorFolder, Guid.Empty, String.Empty, 0);
                    }
                    else {
                        foreach (var p in partners) {
                            CreateDesktopShortCut(m, pathToCloudConnectorFolder, p.Item3, p.Item1, p.Item2);
                        }
                    }
                }
                catch (Exception e) {
                    EDTracing.TraceError("Could not create desktop icon short cuts: {0}", e);
                    // The first failure stops the remaining modules. Shortcuts saved before the
                    // failure are kept.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// waited counts only sleep time, not the time spent checking for the file, so the real
        /// wait can run a little past maxWaitTime. Returning does not mean the file exists.
        /// </summary>
        private void WaitUntilPartnersTxtFileIsWrittenByQuataRenY( string pathToCloudConnectorFolder, TimeSpan maxWaitTime ) {
            var waited = 0;
            while ( !File.Exists( GetPathToPartnersTxtFile( pathToCloudConnectorFolder ) ) && TimeSpan.FromMilliseconds( waited ) < maxWaitTime ) {
                System.Threading.Thread.Sleep( TimeSpan.FromMilliseconds(100) );
                waited += 100;
            }
        }

        private static string GetPathToPartnersTxtFile(string pathToCloudConnectorFolder) {
            return Path.Combine(pathToCloudConnectorFolder, "Partners.txt");
        }

        /// <summary>
        /// Guid.Empty selects the partner-less form. The shortcut runs the copied connector with
        /// "Start&lt;identifier&gt;", followed by " -p &lt;partnerId&gt;" when a partner is given.
        /// </summary>
        private void CreateDesktopShortCut(Module module, string pathToCloudConnectorFolder, Guid partnerId, string partnerName, int color) {
            var shortcutProperties = new StringBuilder();
            shortcutProperties.Append(String.Format("Start{0}", module.Identifier.ToString()));
            var iconPath = module.GetPathToIconInInstallationFolder(GetPathToQuataRenCloudFolder());
            string shortCutName;

            // QuataRen Y
            if (partnerId != Guid.Empty) {
                shortcutProperties.Append( " -p " ).Append( partnerId );
                // The partner name goes into the file name, so two partners with the same name
                // share one shortcut path.
                shortCutName = String.Format("{0} {1}.lnk", module.Name, partnerName);
                // A recolored icon is made only for QuataRenY with a nonzero color. Other modules
                // keep the icon from their installation folder.
                if ( color != 0 && module.Identifier == ClientModuleIdentifier.QuataRenY ) {
                    // OSX does not seem to like IWshRuntimeLibrary way of creating a shortcut (when changing the icon again and again)! See http://stackoverflow.com/questions/31136366/weird-wshshortcut-problem-with-only-sometimes-working-icon-changing
                    // Workaround: Load bitmap, replace color depending on color of selected partner, save as new .ico file with Partner guid as name
                    var defaultIconBytes = File.ReadAllBytes(iconPath);
                    var editedIconBytes = ChangeQuataRenYIconColor(defaultIconBytes, color);
                    // The icon is written into the QuataRenY folder under the partner's guid,
                    // giving each partner its own file instead of changing one shared icon.
                    iconPath = Path.Combine( GetPathToQuataRenCloudFolder(), ClientModuleIdentifier.QuataRenY.ToString(), string.Format( "{0}.ico", partnerId ) );
                    File.WriteAllBytes(iconPath, editedIconBytes);
                }
                // Cloud Connector
            }
            else {
                // Without a partner there is one shortcut per module, named "<module name>
                // Cloud.lnk".
                shortCutName = String.Format("{0} Cloud.lnk", module.Name);
            }

            var shell = new IWshRuntimeLibrary.WshShell();
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortCutName);
            var shortCut = (IWshShortcut) shell.CreateShortcut(path);
            shortCut.Arguments = shortcutProperties.ToString();
            shortCut.WorkingDirectory = pathToCloudConnectorFolder;
            shortCut.Description = QuataRenCloudShortCutsDescription;
            // Every shortcut targets CloudConnector.exe in the connector folder rather than the
            // module executable, so that copy must exist for the shortcut to work.
            shortCut.TargetPath = Path.Combine(pathToCloudConnectorFolder, String.Format("{0}.exe", ClientModuleIdentifier.CloudConnector.ToString()));
            shortCut.IconLocation = iconPath;
            shortCut.Save();
        }

        /// <summary>
        /// Http://stackoverflow.com/questions/27959856/replace-a-color-into-an-icon-file-loaded-as-a-byte-program-written-in-c-sharp?lq=1
        /// </summary>
        private static byte[] ChangeQuataRenYIconColor( byte[] iconBytes, int colorAsint ) {
            // Pixels are read from iconBytes and written to this copy, so changed bytes never feed
            // back into later tests.
            byte[] newIconBytes = iconBytes.ToArray();
            // The int is split from high byte to low byte into alpha, red, green and blue; for
            // example 0x00FF0000 gives A=0, R=255, G=0, B=0. Alpha is not used below.
            var rgb = Color.FromArgb( (byte) ( ( colorAsint >> 24 ) & 0xFF ), (byte) ( ( colorAsint >> 16 ) & 0xFF ), (byte) ( ( colorAsint >> 8 ) & 0xFF ), (byte) ( colorAsint & 0xFF ) );
            var refColor = Color.FromArgb( 150, 176, 81 );
            // This follows the ICO layout: a 6-byte header with the little-endian image count at
            // offsets 4 and 5, then one 16-byte directory entry per image starting at offset 6.
            var nbIcons = iconBytes[4] + 256 * iconBytes[5];
            for ( int i = 0; i < nbIcons; i++ ) {
                // The entry's 4-byte little-endian fields at entry offset 8 (file offset 6 + 16i +
                // 8) and entry offset 12 hold the image data size and its start position.
                var imSize = iconBytes[i * 16 + 14] + 256 * iconBytes[i * 16 + 15] + 65536 * iconBytes[i * 16 + 16] + 16777216 * iconBytes[i * 16 + 17];
                var imPos = iconBytes[i * 16 + 18] + 256 * iconBytes[i * 16 + 19] + 65536 * iconBytes[i * 16 + 20] + 16777216 * iconBytes[i * 16 + 21];
                // The image's header length is taken from the first byte of the bitmap header, and
                // pixel scanning starts right after it.
                var headSize = iconBytes[imPos];
                var imWidth = iconBytes[imPos + 14];
                // This is the byte 14 bytes into the image header, which in a BITMAPINFOHEADER is
                // the low byte of the bit count. Entries where it is below 8 are left untouched.
                if ( imWidth < 8 ) {
                    continue;
                }
                // Pixels are walked 4 bytes at a time in blue, green, red order, and the loop
                // stops before a pixel that would reach the end of the image data.
                for ( int j = imPos + headSize; j + 4 < imPos + imSize; j += 4 ) {
                    //slight allowance for anti-aliasing
                    var r = iconBytes[j + 2];
                    var g = iconBytes[j + 1];
                    var b = iconBytes[j];
                    // Only greenish pixels with green > red > blue are changed. This keeps
                    // anti-aliased edge pixels of the green shape while leaving grey and other
                    // colors alone.
                    if ( g > r && r > b ) {
                        // k is how far green lies above the reference green of 176, out of the 79
                        // steps to 255. For g=215, k=39/79≈0.49, and a target red of 0 becomes
                        // (int)(0.49*255)=125. Pixels with g≤176 get k=0 and the exact target
                        // color.
                        var k = ( ( g - (double) refColor.G ) / ( 255 - refColor.G ) );
                        k = Math.Max( k, 0 );
                        var r2 = (int)( rgb.R + k * ( 255 - rgb.R ) );
                        var g2 = (int)( rgb.G + k * ( 255 - rgb.G ) );
                        var b2 = (int)( rgb.B + k * ( 255 - rgb.B ) );
                        newIconBytes[j + 2] = (byte)r2;
                        newIconBytes[j + 1] = (byte)g2;
                        newIconBytes[j] = (byte)b2;
                    }
                }
            }
            return newIconBytes;
        }

        /// <returns>Null if file could not be opened, otherwise a possibly empty list of parsed partners from partner.txt file </returns>
        private static List<Tuple<String, int, Guid>> ReadPartnersFromTextFile(string pathToCloudConnectorFolder) {
            try {
                // Each line must be "name;colorInt;guid" and becomes (name, color, partner id).
                // Any malformed line makes the whole read return null instead of skipping that
                // line.
                return File.ReadAllLines(GetPathToPartnersTxtFile(pathToCloudConnectorFolder)).Select(line => line.Split(';')).Select(tokens => new Tuple<string, int, Guid>(tokens[0], Int32.Parse(tokens[1]), Guid.Parse(tokens[2]))).ToList();
            }
            catch (Exception e) {
                EDTracing.TraceError("Could not read partners from partners.txt: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// Http://msdn.microsoft.com/en-us/library/win32/aa376977%28v=vs.85%29.aspx - source about where shutting down apps are registered.
        /// </summary>
        public void CopyPaymentTerminalMangerIntoAutoStart() {
            // Writes a per-user Run entry that starts the copied connector with the
            // StartCloudPaymentTerminalManager argument at logon.
            const string autoStartValueName = "CloudPaymentTerminalManager";
            try {
                var pathToCloudConnector = Path.Combine(GetPathToQuataRenCloudFolder(), ClientModuleIdentifier.CloudConnector.ToString(),
                                                        String.Format("{0}.exe", ClientModuleIdentifier.CloudConnector.ToString()));
                EDTracing.TraceInformation( "Adding CloudPaymentTerminalManager at: {0} with arguments: StartCloudPaymentTerminalManager to autostart", pathToCloudConnector );
                using ( var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true) ) {
                    if ( registryKey == null ) {
                        return;
                    }
                    // The path is quoted so that spaces in the local application data path
                    // survive. The value is rewritten only when it is missing or differs.
                    var command = string.Concat( "\"", pathToCloudConnector, "\" StartCloudPaymentTerminalManager" );
                    var commandValue = registryKey.GetValue(autoStartValueName);
                    if ( commandValue == null || commandValue.ToString() != command ) {
                        registryKey.SetValue( autoStartValueName, command );
                    }
                }
            }
            catch (Exception e) {
                EDTracing.TraceError("Error adding call detection to autostart: {0}", e);
            }
        }

        /// <summary>
        /// The certificate is kept while any marked desktop shortcut remains. Because a failed
        /// shortcut scan returns an empty list, a scan error also leads to deletion.
        /// </summary>
        public void DeleteCertificateIfNecessary() {
            if ( GetQuataRenCloudDesktopShortCuts().Any() ) {
                return;
            }
            var pathToClientCertificateFolder = GetPathToClientCertificateFolder();
            try
            {
                if (Directory.Exists(pathToClientCertificateFolder))
                {
                    Directory.Delete(pathToClientCertificateFolder, true);
                }
            }
            catch (Exception e)
            {
                EDTracing.TraceError("Error while deleting cloud certificate folder: {0}", e);
            }
        }

        /// <summary>
        /// The order matters: the whole cloud folder, including any old certificate, is wiped
        /// before the support certificate is downloaded. Reversing these steps would delete the new
        /// certificate.
        /// </summary>
        public bool StartSupportCloudConnector(string cloudLoginUserName, string cloudLoginPassword) {
            if (!DeleteCloudFolder()) {
                EDTracing.TraceError("Could not delete cloud folder for support connection.");
                return false;
            }
            if (!ThreeFactorAuthenticationUtility.DownloadCertificateForSupport(GetPathToClientCertificateFolder(), cloudLoginUserName, cloudLoginPassword)) {
                EDTracing.TraceInformation("Three factor authentication for support failed!");
                return false;
            }
            // The connector is copied before the module update so the fresh cloud folder holds the
            // executable that shortcuts target.
            CopyCloudConnectorExeToQuataRenCloudFolderIfNecessary();
            if (!UpdateClientModulesIfNecessary()) {
                EDTracing.TraceError("Could not update client modules...");
                return false;
            }
            return true;
        }
    }
}
