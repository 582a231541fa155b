// Stand-in for the OPC server's configurator (MasterOpc.ShowGui.exe), which is not on this
// machine: it only shows that it was started, by adding a line to ShowGui.log beside itself.
using System;
using System.IO;

namespace MasterOpc.ShowGui
{
    static class Program
    {
        static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string line = DateTime.Now.ToString("s") + " MasterOpc.ShowGui started, pid " + System.Diagnostics.Process.GetCurrentProcess().Id + " " + string.Join(" ", args);
            File.AppendAllText(Path.Combine(folder, "ShowGui.log"), line + Environment.NewLine);
        }
    }
}
