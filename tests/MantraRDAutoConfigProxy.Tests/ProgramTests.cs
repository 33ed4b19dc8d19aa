/*
 * Runs the built program as a child process with a controlled HTTPS_PROXY value and checks the
 * ProxySettings.xml file and log it leaves behind. These are the same machine-wide paths the
 * program uses, so each test puts back what it changes. A missing file is treated as an empty log,
 * and uppercase and lowercase remove arguments are both used.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MantraRDAutoConfigProxy.Tests
{
    public class ProgramTests
    {
        static string ServicePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "mantra", "crd");
        static string XmlPath = Path.Combine(ServicePath, "ProxySettings.xml");
        static string LogPath = Path.Combine(ServicePath, "log", "MANTRA_RDService.log");

        //Starts the built program as a user does, with the given proxy (null: none), and returns what it prints.
        static string Run(string proxy, string arg = "")
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "MantraRDAutoConfigProxy.dll " + arg);
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardOutput = true;
            // Clears every proxy variable in both casings so a proxy set on the test machine
            // cannot leak into the child and change what gets saved.
            foreach (string name in new[] { "HTTPS_PROXY", "https_proxy", "HTTP_PROXY", "http_proxy", "ALL_PROXY", "all_proxy" })
            {
                start.Environment.Remove(name);
            }
            if (proxy != null)
            {
                start.Environment["HTTPS_PROXY"] = proxy;
            }
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child while the test waits for it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ProxyIsSavedAndRemoved()
        {
            // The host proxy.local and port 3128 are expected to be stored as separate elements.
            Run("http://proxy.local:3128");
            string xml = File.ReadAllText(XmlPath);
            Assert.Contains("<ProxyServer>proxy.local</ProxyServer>", xml);
            Assert.Contains("<ProxyPort>3128</ProxyPort>", xml);

            Run(null, "REMOVE");
            Assert.False(File.Exists(XmlPath));

            //Nothing saved yet on this machine: remove has nothing to do and must not fail.
            Directory.Move(ServicePath, ServicePath + ".moved");
            try
            {
                Assert.DoesNotContain("Failed", Run(null, "remove"));
            }
            finally
            {
                // The run may have recreated the folder, for example when logging, and
                // Directory.Move fails if its destination already exists.
                if (Directory.Exists(ServicePath))
                {
                    Directory.Delete(ServicePath, true);
                }
                Directory.Move(ServicePath + ".moved", ServicePath);
            }
        }

        [Fact]
        public void ProxyWithoutPortSavesSchemeDefault()
        {
            // With no port given, the expected port follows the scheme: 80 for http and 443 for
            // https.
            Run("http://proxy.local");
            string http = File.ReadAllText(XmlPath);
            Run("https://proxy.local");
            string https = File.ReadAllText(XmlPath);
            // The file is deleted before the asserts so that a failing assert does not leave it in
            // place.
            File.Delete(XmlPath);
            Assert.Contains("<ProxyPort>80</ProxyPort>", http);
            Assert.Contains("<ProxyPort>443</ProxyPort>", https);
        }

        [Fact]
        public void NoProxySavesAndLogsNothing()
        {
            // Records the log size first; a run with no proxy must not add anything to the log.
            long logLength = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
            Run(null);
            Assert.False(File.Exists(XmlPath));
            Assert.Equal(logLength, File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0);
        }

        [Fact]
        public void FailuresArePrintedAndLogged()
        {
            string log = File.Exists(LogPath) ? File.ReadAllText(LogPath) : null;
            // A folder at the XML path makes both writing and deleting that file fail, which
            // produces the UnauthorizedAccessException checked below.
            Directory.CreateDirectory(XmlPath);
            try
            {
                Assert.Contains("Failed to write proxy setting.", Run("http://proxy.local:3128"));
                Assert.Contains("Failed to remove proxy setting.", Run(null, "remove"));
                // Skips the log text that existed before this test, so only entries from these two
                // runs are checked.
                Assert.Contains("System.UnauthorizedAccessException", File.ReadAllText(LogPath).Substring(log?.Length ?? 0));
            }
            finally
            {
                Directory.Delete(XmlPath);
                // Puts the log back exactly as it was, removing it if the test created it.
                if (log == null)
                {
                    File.Delete(LogPath);
                }
                else
                {
                    File.WriteAllText(LogPath, log);
                }
            }
        }
    }
}
