using System;
using System.IO;
using CloudConnector.Utilities;
using Xunit;

namespace CloudConnector.Tests
{
    public class TracingAndObfuscationTests
    {
        [Fact]
        public void TraceErrorWritesAnErrorEntryIntoTheTraceFile()
        {
            // A new guid in the file name keeps each run's trace file apart from earlier ones.
            var traceFileName = string.Format("CloudConnector.Tests.{0}.txt", Guid.NewGuid());
            EDTracing.SetTracing(traceFileName, Path.GetTempPath());

            EDTracing.TraceError("Could not find path to executable at {0}", "Scheduler.exe");

            // SetTracing joins folder and file name with a backslash.
            var traceFilePath = Path.GetTempPath() + "\\" + traceFileName;
            // FileShare.ReadWrite lets the file be read while the trace writer may still hold it
            // open.
            using (var reader = new StreamReader(new FileStream(traceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var entry = reader.ReadToEnd();
                Assert.StartsWith("Error,", entry);
                // The entry starts with the level and ends with the formatted message; the fields
                // between them are not checked.
                Assert.EndsWith(",Could not find path to executable at Scheduler.exe" + Environment.NewLine, entry);
            }
            File.Delete(traceFilePath);
        }

        [Fact]
        public void DeObfuscateTurnsWhatObfuscateGivesBackIntoTheText()
        {
            var obfuscated = SecureLiteralsUtility.Obfuscate("Password-1234 with a key longer than the key");

            Assert.NotEqual("Password-1234 with a key longer than the key", obfuscated);
            Assert.Equal("Password-1234 with a key longer than the key", SecureLiteralsUtility.DeObfuscate(obfuscated));
        }
    }
}
