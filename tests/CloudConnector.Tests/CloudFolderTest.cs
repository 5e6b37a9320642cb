using System;
using System.IO;
using CloudConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudConnector.Tests
{
    /// <summary>
    /// Points the cloud folder and the desktop into a new temporary folder for each test. Mono reads XDG_DATA_HOME and XDG_DESKTOP_DIR for them.
    /// </summary>
    public abstract class CloudFolderTest : IDisposable
    {
        private readonly string temporaryFolder = Path.Combine(Path.GetTempPath(), "CloudConnector.Tests", Guid.NewGuid().ToString());

        protected CloudFolderTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(temporaryFolder, "data"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(temporaryFolder, "Desktop"));
            Directory.CreateDirectory(DesktopFolder);
        }

        protected static string CloudFolder
        {
            get { return MainViewModel.GetPathToQuataRenCloudFolder(); }
        }

        protected static string DesktopFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
        }

        public void Dispose()
        {
            Directory.Delete(temporaryFolder, true);
        }
    }
}
