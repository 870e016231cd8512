/*
 * Runs the installer executable end to end under mono. Each test clears the SQL Server key in a
 * throwaway Mono registry and writes Reporting Services values for a 2005 or 2000 layout inside a
 * temporary folder. It then starts the installer and checks whether the component file reached the
 * expected Bin folder. The warning tests find the installer's box with xdotool and press Return so
 * the process can exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CpyCIMSRsLibSTD.Tests
{
    /// <summary>
    /// Runs the built installer under mono, as its users do, from a fresh folder with the component
    /// beside it, against Reporting Services registry values written here into a temporary Mono registry.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own random folder,
        /// which Dispose deletes.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        static InstallerTests()
        {
            // Mono reads these at the first registry call; the installer inherits them.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // The registry paths written below use backslashes; this setting has Mono map them,
            // and letter case, onto the real files.
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
        }

        public InstallerTests()
        {
            // The registry folder is set once per process and shared by all tests, so leftovers
            // from earlier tests are removed here; false means no error when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree("Software\\Microsoft\\Microsoft SQL Server", false);
            Directory.CreateDirectory(dir);
            File.Copy(typeof(Form1).Assembly.Location, Path.Combine(dir, "CpyCIMSRsLibSTD.exe"));
            // This text is the marker that the assertions compare against.
            File.WriteAllText(Path.Combine(dir, "CIMSRSLibSTD.dll"), "new component");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void SetValue(string key, string name, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Microsoft SQL Server\\" + key))
                k.SetValue(name, value);
        }

        private string Bin(string path)
        {
            // Also returns an existing folder: "MSSQL.2/ReportServer" gives
            // dir/MSSQL.2/ReportServer/Bin.
            return Directory.CreateDirectory(Path.Combine(dir, path, "Bin")).FullName;
        }

        private Process Start(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        private Process StartInstaller()
        {
            return Start("mono", dir + "/CpyCIMSRsLibSTD.exe");
        }

        /// <summary>Writes a 2005-style install under the given version and returns its Bin folder.</summary>
        private string Rs2005(string version)
        {
            SetValue("Reporting Services\\Version", "Version", version);
            // Stored with backslashes, as Windows would; the returned Bin sits under the sibling
            // ReportServer folder, not under SQLPath itself.
            SetValue("MSSQL.2\\Setup", "SQLPath", (dir + "/MSSQL.2/MSSQL").Replace('/', '\\'));
            return Bin("MSSQL.2/ReportServer");
        }

        private void AssertEnds(Process installer)
        {
            // A hung installer, such as one stuck on an open box, fails after 60 seconds instead
            // of stalling the run.
            Assert.True(installer.WaitForExit(60000), "the installer did not end");
        }

        [Fact]
        public void Rs2005GetsTheComponentInItsReportServerBin()
        {
            string bin = Rs2005("9.00.1399.00");

            AssertEnds(StartInstaller());

            Assert.Equal("new component", File.ReadAllText(Path.Combine(bin, "CIMSRSLibSTD.dll")));
        }

        [Fact]
        public void Rs2000FoundThroughTheParentKeyHasItsOlderCopyReplaced()
        {
            SetValue("Reporting Services", "Version", "8.00.743.00");
            // Only the path is written; the config file itself is never created, and the test
            // expects the copy in the Bin beside it.
            SetValue("80\\Reporting Services", "RSConfigFilePath", (dir + "/ReportServer/RSReportServer.config").Replace('/', '\\'));
            string copy = Path.Combine(Bin("ReportServer"), "CIMSRSLibSTD.dll");
            File.WriteAllText(copy, "older component");

            AssertEnds(StartInstaller());

            Assert.Equal("new component", File.ReadAllText(copy));
        }

        [Theory]
        [InlineData("10.50.1600.1", null, null)]
        [InlineData("9.00.1399.00", "Reporting Services\\Version", "Version")]
        [InlineData("9.00.1399.00", "MSSQL.2\\Setup", "SQLPath")]
        public void UnsupportedVersionOrMissingValueWarnsAndCopiesNothing(string version, string key, string missing)
        {
            string bin = Rs2005(version);
            // With null, every value stays, so only the version 10.50 causes the warning.
            if (missing != null)
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Microsoft SQL Server\\" + key, true))
                    k.DeleteValue(missing);

            using (Process installer = StartInstaller())
            {
                // timeout caps xdotool's --sync wait at 60 seconds; its first output line is the
                // window id.
                Process search = Start("timeout", "60 xdotool search --sync --onlyvisible --name \"Installing CIMS Report Component\"");
                string window = search.StandardOutput.ReadLine();
                Assert.False(string.IsNullOrEmpty(window), "no warning box appeared");
                // Checked while the box is still open, so nothing has been copied before it is
                // dismissed.
                Assert.Empty(Directory.GetFiles(bin));

                // Pressing Return closes the box, which is what lets the installer reach its end.
                Start("xdotool", "key --window " + window + " Return").WaitForExit();
                AssertEnds(installer);
            }
        }
    }
}
