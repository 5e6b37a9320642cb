/*
 * Stand-in for the Windows Script Host COM library, which no package registry serves. Only what
 * MainViewModel calls is here. A shortcut is kept as a plain text file of "Property=Value" lines
 * instead of the binary .lnk format; CreateShortcut on an existing file reads those lines back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// This stub accepts any path, while the Windows Script Host object rejects a link path
        /// that does not end in .lnk or .url.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string pathLink;

            public WshShortcut(string pathLink)
            {
                this.pathLink = pathLink;
                if (!File.Exists(pathLink))
                {
                    return;
                }

                var properties = File.ReadAllLines(pathLink).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
                Description = Read(properties, "Description");
                Arguments = Read(properties, "Arguments");
                WorkingDirectory = Read(properties, "WorkingDirectory");
                TargetPath = Read(properties, "TargetPath");
                IconLocation = Read(properties, "IconLocation");
            }

            public string Description { get; set; }
            public string Arguments { get; set; }
            public string WorkingDirectory { get; set; }
            public string TargetPath { get; set; }
            public string IconLocation { get; set; }

            public void Save()
            {
                File.WriteAllLines(pathLink, new[]
                {
                    "Description=" + Description,
                    "Arguments=" + Arguments,
                    "WorkingDirectory=" + WorkingDirectory,
                    "TargetPath=" + TargetPath,
                    "IconLocation=" + IconLocation
                });
            }

            private static string Read(Dictionary<string, string> properties, string name)
            {
                string value;
                return properties.TryGetValue(name, out value) ? value : string.Empty;
            }
        }
    }
}
