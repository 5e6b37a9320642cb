/*
 * Extracts every zip entry under the target folder, keeping the entry paths; an existing file
 * there makes it throw.
 */
using System.IO.Compression;

namespace CloudConnector.Utilities
{
    public static class ZipUtility
    {
        public static void UnpackZipFile(string zipFilePath, string targetFolder)
        {
            ZipFile.ExtractToDirectory(zipFilePath, targetFolder);
        }
    }
}
