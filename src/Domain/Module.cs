/*
 * Holds one client module's install state, version and description, and derives its display name
 * and its icon path from the identifier and version.
 */
using System.IO;

namespace CloudConnector.Domain
{
    public class Module
    {
        public bool IsInstalled { get; set; }

        public string Description { get; set; }

        public ClientModuleIdentifier Identifier { get; set; }

        public string Version { get; set; }

        public string Name
        {
            // Only the Scheduler takes its name from GeneralStrings; every other module shows its
            // enum name.
            get { return Identifier == ClientModuleIdentifier.Scheduler ? GeneralStrings.Scheduler : Identifier.ToString(); }
        }

        /// <summary>
        /// The icon lies beside the module's executable, for example: %localappdata%\QuataRenCloud\QuataRenY\QuataRenY36\QuataRenY.ico
        /// </summary>
        public string GetPathToIconInInstallationFolder(string pathToCloudFolder)
        {
            // The format string holds a literal backslash, so the part after the module folder
            // always uses Windows separators.
            return Path.Combine(pathToCloudFolder, Identifier.ToString(), string.Format("{0}{1}\\{2}.ico", Identifier, Version, Identifier));
        }
    }
}
