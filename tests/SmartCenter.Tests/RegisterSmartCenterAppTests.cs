/*
 * Runs the registration tool as a separate process and checks its exit code, its printed output
 * and the folders it leaves under the machine-wide application data store. Run starts the tool,
 * through mono when the tests themselves run on Mono, and reads all of standard output before
 * waiting for exit. Each store test first calls the tool with help so that both settings stores
 * exist. The tests work on the real store folder, so files they place there are what the tool acts
 * on.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SmartCenter.Tests
{
    /// <summary>
    /// Runs RegisterSmartCenterApp.exe as a user would, under Mono beside the tests.
    /// </summary>
    public class RegisterSmartCenterAppTests
    {
        /// <summary>
        /// The machine-wide data folder joined with the tool's own directory name; both
        /// UpdateAppSettings and DefaultAppSettings are expected directly under it.
        /// </summary>
        static readonly string StoreRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            RegisterSmartCenterApp.ApplicationInfo.directory);

        static int Run(out string output, params string[] args)
        {
            string exe = typeof(RegisterSmartCenterApp.ApplicationInfo).Assembly.Location;
            // When the Mono.Runtime type is present, the exe is passed as a quoted first argument
            // to mono; otherwise it is started directly. The tool's own arguments are joined with
            // single spaces and not quoted.
            var start = new ProcessStartInfo(Type.GetType("Mono.Runtime") != null ? "mono" : exe)
            {
                Arguments = (Type.GetType("Mono.Runtime") != null ? "\"" + exe + "\" " : "") + string.Join(" ", args),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, since waiting first could block if
                // the tool fills the redirected pipe.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void HelpPrintsUsageAndCreatesBothStores()
        {
            string output;
            Assert.Equal(0, Run(out output, "help"));
            Assert.Contains("Usage:", output);
            Assert.True(Directory.Exists(Path.Combine(StoreRoot, "UpdateAppSettings")));
            Assert.True(Directory.Exists(Path.Combine(StoreRoot, "DefaultAppSettings")));
        }

        [Fact]
        public void PurgeUpdateStoreDeletesEveryFile()
        {
            string output;
            Run(out output, "help");
            string store = Path.Combine(StoreRoot, "UpdateAppSettings");
            File.WriteAllText(Path.Combine(store, "AppList.xml"), "<ArrayOfString/>");
            File.WriteAllText(Path.Combine(store, Guid.NewGuid() + ".xml"), "<AppManagementSetting/>");

            Assert.Equal(0, Run(out output, "purgestore", "updateconfig"));
            Assert.Contains("Purged UpdateConfig", output);
            Assert.Empty(Directory.GetFiles(store));
        }

        [Fact]
        public void PurgeDefaultStoreKeepsABackupAndStartsEmpty()
        {
            string output;
            Run(out output, "help");
            string store = Path.Combine(StoreRoot, "DefaultAppSettings");
            string tile = Guid.NewGuid() + ".xml";
            File.WriteAllText(Path.Combine(store, tile), "<AppManagementSetting/>");

            Assert.Equal(0, Run(out output, "purgestore", "DefaultConfig"));
            Assert.Empty(Directory.GetFiles(store));
            // Backup folder names carry a suffix after "DefaultAppSettings Backup ", so they are
            // found by pattern. Any backup holding this tile's file passes, and then every match
            // is removed.
            string[] backups = Directory.GetDirectories(StoreRoot, "DefaultAppSettings Backup *");
            Assert.Contains(backups, backup => File.Exists(Path.Combine(backup, tile)));
            foreach (string backup in backups)
                Directory.Delete(backup, true);
        }

        [Theory]
        [InlineData("purgestore", "bogus")]
        [InlineData("updateconfig")]
        [InlineData("frobnicate", "x")]
        public void UnknownOrIncompleteCommandsFail(params string[] args)
        {
            string output;
            // Exit code 1 and "not successful" are expected for an unknown store name, a command
            // given without its argument, and an unknown command.
            Assert.Equal(1, Run(out output, args));
            Assert.Contains("not successful", output);
        }
    }
}
