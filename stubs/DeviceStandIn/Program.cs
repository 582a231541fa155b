// Stand-in for a metering device (a Modbus slave), which is not on this machine: it answers the
// driver's link (SocketEx) on 127.0.0.1 over TCP or UDP, in Modbus RTU or Modbus ASCII, with
// functions 0x03 and 0x10 on register images read from files (register N = big-endian word at
// bytes 2N, 2N+1). Each slave address has its own image; frames for other addresses get no reply.
// Usage: DeviceStandIn tcp|udp <port> <address>=<image file> [<address>=<image file> ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    static class Program
    {
        static readonly Dictionary<byte, byte[]> Images = new Dictionary<byte, byte[]>();

        static int Main(string[] args)
        {
            try
            {
                if (args.Length < 3 || (args[0] != "tcp" && args[0] != "udp")) throw new FormatException();
                for (int i = 2; i < args.Length; i++)
                {
                    int eq = args[i].IndexOf('=');
                    Images[byte.Parse(args[i].Substring(0, eq))] = File.ReadAllBytes(args[i].Substring(eq + 1));
                }
                IPEndPoint ep = new IPEndPoint(IPAddress.Loopback, int.Parse(args[1]));
                TcpListener listener = new TcpListener(ep);
                Socket udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                if (args[0] == "tcp") listener.Start(); else udp.Bind(ep);
                Console.WriteLine("{0} {1}, addresses {2}", args[0], ep,
                    string.Join(", ", Images.Select(im => im.Key + " (" + im.Value.Length / 2 + " registers)")));
                if (args[0] == "tcp")
                {
                    while (true)
                    {
                        Socket client = listener.AcceptSocket();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                byte[] datagram = new byte[3000];
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n = udp.ReceiveFrom(datagram, ref from);
                    List<byte> buf = new List<byte>(datagram.Take(n));
                    byte[] frame;
                    bool ascii;
                    if (!TakeFrame(buf, out frame, out ascii)) { Console.WriteLine("{0}: incomplete frame dropped", from); continue; }
                    byte[] answer = Reply(frame, ascii);
                    if (answer != null) udp.SendTo(answer, from);
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                Console.WriteLine("Usage: mono DeviceStandIn.exe tcp|udp <port> <address>=<image file> [<address>=<image file> ...]");
                return 1;
            }
        }

        // One thread per TCP client: frames are assembled from the stream, a piece at a time.
        static void Serve(Socket client)
        {
            string who = client.RemoteEndPoint.ToString();
            Console.WriteLine("{0} connected", who);
            List<byte> buf = new List<byte>();
            byte[] chunk = new byte[3000];
            try
            {
                int n;
                while ((n = client.Receive(chunk)) > 0)
                {
                    buf.AddRange(chunk.Take(n));
                    byte[] frame;
                    bool ascii;
                    while (TakeFrame(buf, out frame, out ascii))
                    {
                        byte[] answer = Reply(frame, ascii);
                        if (answer != null) client.Send(answer); // one send per answer
                    }
                }
            }
            catch (SocketException) { }
            client.Close();
            Console.WriteLine("{0} closed", who);
        }

        // Takes one whole frame off the front of buf; false while it is incomplete. frame is the
        // request without its checksum, or null when the checksum is bad (the frame is dropped).
        static bool TakeFrame(List<byte> buf, out byte[] frame, out bool ascii)
        {
            frame = null;
            ascii = buf.Count > 0 && buf[0] == ':';
            if (ascii)
            {
                int lf = buf.IndexOf(10);
                if (lf < 0) { if (buf.Count > 3000) buf.Clear(); return false; }
                string hex = Encoding.ASCII.GetString(buf.ToArray(), 1, lf - 1).TrimEnd('\r');
                buf.RemoveRange(0, lf + 1);
                if (hex.Length % 2 != 0 || hex.Length < 6) return true;
                byte[] bytes = new byte[hex.Length / 2];
                try { for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16); }
                catch (FormatException) { return true; }
                if (Lrc(bytes, bytes.Length - 1) == bytes[bytes.Length - 1]) frame = bytes.Take(bytes.Length - 1).ToArray();
                return true;
            }
            if (buf.Count < 2) return false;
            int len = buf[1] == 0x03 ? 8 : buf[1] == 0x10 ? (buf.Count < 7 ? int.MaxValue : 9 + buf[6]) : 0;
            byte[] raw = buf.ToArray();
            for (int n = 4; len == 0 && n <= raw.Length; n++) // other functions: the frame ends where the CRC matches
                if (Crc16(raw, n - 2) == (raw[n - 2] | raw[n - 1] << 8)) len = n;
            if (len == 0 || len > raw.Length) { if (buf.Count > 2058) buf.Clear(); return false; }
            buf.RemoveRange(0, len);
            if (Crc16(raw, len - 2) == (raw[len - 2] | raw[len - 1] << 8)) frame = raw.Take(len - 2).ToArray();
            return true;
        }

        // The answer in the request's framing, or null when there is none.
        static byte[] Reply(byte[] frame, bool ascii)
        {
            if (frame == null) { Console.WriteLine("bad checksum, frame dropped"); return null; }
            byte[] pdu = Answer(frame);
            if (pdu == null) return null;
            if (ascii)
                return Encoding.ASCII.GetBytes(":" + string.Concat(pdu.Select(b => b.ToString("X2"))) + Lrc(pdu, pdu.Length).ToString("X2") + "\r\n");
            ushort crc = Crc16(pdu, pdu.Length);
            return pdu.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        // Carries out a request [addr][func][data] on the address's image; the answer has no checksum.
        static byte[] Answer(byte[] f)
        {
            byte[] image;
            if (!Images.TryGetValue(f[0], out image)) { Console.WriteLine("addr {0}: unknown, no reply", f[0]); return null; }
            int start = f.Length >= 6 ? f[2] << 8 | f[3] : 0, count = f.Length >= 6 ? f[4] << 8 | f[5] : 0;
            string what = string.Format("addr {0}, func {1:X2}, registers {2}..{3}", f[0], f[1], start, start + count - 1);
            int error = 0;
            if (f[1] != 0x03 && f[1] != 0x10) error = 1;
            else if (f[1] == 0x03 ? (f.Length != 6 || count < 1 || count > 125)
                                  : (f.Length < 7 || count < 1 || count > 123 || f[6] != 2 * count || f.Length != 7 + 2 * count)) error = 3;
            else if (start + count > image.Length / 2) error = 2;
            if (error != 0)
            {
                Console.WriteLine(error == 1 ? "addr {0}, func {1:X2}: exception 01" : what + ": exception {2:X2}", f[0], f[1], error);
                return new byte[] { f[0], (byte)(f[1] | 0x80), (byte)error };
            }
            Console.WriteLine(what + ": ok");
            lock (image)
            {
                if (f[1] == 0x10)
                {
                    Array.Copy(f, 7, image, 2 * start, 2 * count);
                    return f.Take(6).ToArray();
                }
                return new byte[] { f[0], 0x03, (byte)(2 * count) }.Concat(image.Skip(2 * start).Take(2 * count)).ToArray();
            }
        }

        // CRC-16/Modbus (start 0xFFFF, reflected polynomial 0xA001), sent low byte first.
        static ushort Crc16(byte[] data, int size)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < size; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        // LRC: two's complement of the byte sum.
        static byte Lrc(byte[] data, int size)
        {
            int sum = 0;
            for (int i = 0; i < size; i++) sum += data[i];
            return (byte)-sum;
        }
    }
}
