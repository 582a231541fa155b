using System.Diagnostics;
using System.IO;
using Xunit;

namespace Torleria.Tests
{
    public class OpcServerStandInTests
    {
        /// <summary>
        /// The server loads the driver through its factory, builds the tree from the file and hands
        /// the items' values on; the device stays at the licence check, so its link reports a failure.
        /// </summary>
        [Fact]
        public void TheServerLoadsTheDriverAndBuildsTheTree()
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, @"<Server seconds='3'>
  <Element kind='Specon_SK264_Device' name='SK264'>
    <Element kind='Group___AllVariables' name='All'>
      <Element kind='DriverItem___AllVariables.DeviceInfo.DeviceType' name='DeviceType' interval='00:00:01' />
    </Element>
  </Element>
  <Element kind='Unknown_Device' name='X' />
</Server>");
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Harness.BinFolder, "OpcServerStandIn.exe")}\" \"{config}\"")
                { UseShellExecute = false, RedirectStandardOutput = true };
            Process server = Process.Start(start);
            string output = server.StandardOutput.ReadToEnd();
            server.WaitForExit();
            Assert.Contains("log   Драйвер создан", output);
            Assert.Contains("data  SK264/All/DeviceType =  (BadCommFailure)", output);
            Assert.Contains("refused X: Несоответствие категорий! Неизвестное kind==Unknown_Device", output);
        }
    }
}
