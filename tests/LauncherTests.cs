/*
 * Runs the launcher under mono with a prog_dir that points at a fresh temporary folder holding a
 * copy of the GUI executable. It then waits for that copy to write its start line to ShowGui.log
 * in the same folder, which shows the launcher starts the GUI found in the given directory.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Torleria.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Folder of the test assembly; the launcher and GUI executables are taken from beside it.
        /// </summary>
        static string BinFolder => Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location);

        [Fact]
        public void StartConfiguratorStartsTheConfiguratorInProgDir()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(BinFolder, "MasterOpc.ShowGui.exe"), Path.Combine(folder, "MasterOpc.ShowGui.exe"));
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(BinFolder, "StartConfigurator.exe")}\" skipped prog_dir={folder}")
                { UseShellExecute = false };
            // Makes mono match file paths without regard to case or slash direction, so path
            // spellings inside the launched programs still resolve.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Only the launcher is awaited; the GUI it starts keeps running, so its log is polled
            // rather than its exit.
            Process.Start(start).WaitForExit();
            string log = Path.Combine(folder, "ShowGui.log");
            Assert.True(Harness.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("MasterOpc.ShowGui started"), 10));
        }
    }
}
