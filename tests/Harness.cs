using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OpcServerStandIn;

namespace Torleria.Tests
{
    /// <summary>What the tests share: the Connection item's properties, the device stand-in, waiting.</summary>
    static class Harness
    {
        public static string BinFolder => Path.GetDirectoryName(typeof(Harness).Assembly.Location);

        /// <summary>
        /// Every property is given as text and typed by Options.With. The IP address is always the
        /// local host, so only the port, net address and connect type vary.
        /// </summary>
        public static Options Connection(int port, int address, string connectType = "IP network (TCP)") =>
            new Options("Connection").With("Interval", "TimeSpan", "00:00:00.2")
                .With("ConnectType", null, connectType).With("CommPort", null, "COM1").With("BaudRate", "Int32", "9600")
                .With("ModemInitStr", null, "ATZ").With("DialMode", null, "Тональный").With("PhoneNumber", null, "")
                .With("NetAddress", "Int32", address.ToString()).With("ConnectTimeout", "Int32", "15")
                .With("IPAddress", null, "127.0.0.1").With("IPPort", "Int32", port.ToString())
                .With("HardwareTimeout", "Int32", "0").With("RepeatTout", "Int32", "300").With("RepeatCnt", "Int32", "2")
                .With("CallTime", "TimeSpan", "0").With("EnableCallInterval", "TimeSpan", "0")
                .With("CallPeriod", "TimeSpan", "0").With("CallTryCnt", "Int32", "1");

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back before the listener
            // stops.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts the device stand-in serving each (address, image) on a TCP port.</summary>
        public static Process StartDevice(int port, params (int address, byte[] image)[] images)
        {
            string args = "\"" + Path.Combine(BinFolder, "DeviceStandIn.exe") + "\" tcp " + port;
            foreach (var (address, image) in images)
            {
                string file = Path.GetTempFileName();
                File.WriteAllBytes(file, image);
                args += " " + address + "=" + file;
            }
            Process p = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true });
            p.StandardOutput.ReadLine();
            // The rest of the output is drained on a background thread, so the child never stalls
            // on a full pipe and the test process can still exit.
            new Thread(() => p.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            return p;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            // Checked every 100 ms until the deadline, then once more after it.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                if (condition()) return true;
            }
            return condition();
        }
    }
}
