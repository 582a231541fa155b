/*
 * Exercises the Modbus link end to end. A CModbusManager whose IO parameters alias a BasicDevice's
 * buffers, length wrappers and connection flag sends through TransmitBuffer over a SocketEx TCP
 * connection to a DeviceStandIn process. That process serves a 600-byte image at network address
 * 5. The constructor builds this chain afresh for every test, and Dispose kills the process and
 * disposes the driver. The tests cover multi-request reads in RTU and ASCII framing, a write with
 * read-back, an RTU reply split across TCP segments by a relay thread, and an exception reply.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CGeneration8Common;
using Globals;
using OpcServerStandIn;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    /// <summary>The link as a device uses it: CModbusManager → BasicDevice.TransmitBuffer → SocketEx → device stand-in.</summary>
    public unsafe class LinkTests : IDisposable
    {
        readonly Process _stand;
        readonly MainDriver _driver;
        readonly BasicDevice _device;
        readonly CModbusManager _manager;
        readonly byte[] _image = new byte[600];
        readonly int _port;

        public LinkTests()
        {
            // Each byte is i*7 truncated to a byte, so misplaced data shows; e.g. byte 40 holds
            // 280 mod 256 = 24.
            for (int i = 0; i < _image.Length; i++) _image[i] = (byte)(i * 7);
            int port = _port = Harness.FreePort();
            // The image is served at address 5, matching m_NetNum below, so requests from the
            // manager are answered.
            _stand = Harness.StartDevice(port, (5, _image));
            Services services = new Services { Log = { Print = false } };
            _driver = new MainDriver(services);
            _device = new BasicDevice(new Options("X"), _driver, null, services, MainDriver.ProgTypes.SK264);
            _device._RepeatCnt = 1;
            // Declares the comm port as a TCP network connection, to match the SocketEx attached
            // next.
            _device.SetCommPort(new CommPortEx_2 { m_ConnectType = CCommPort.TConnectType.IPNetworkConnectTCP });
            SocketEx socket = new SocketEx(services);
            // A return of 1 is the success code the test requires before attaching the socket.
            Assert.Equal(1, socket.InitSocket("127.0.0.1", port, 500, 1, true, 0));
            _device.SetSocket(socket);
            // The manager receives references to the device's own buffers and wrappers, and
            // TransmitBuffer as its send callback. Frames it builds are therefore the ones the
            // device sends, and replies land where the manager parses them.
            _manager = new CModbusManager(new CModbusManager.TIOParameters
            {
                m_RxBinBuf = _device._inBuffer, m_TxBinBuf = _device._outBuffer, m_RxBinLen = _device._nBytesRead,
                m_TxBinLen = _device._poketLength, m_IsConnected = _device._connectionStatus, m_NetNum = 5,
                m_pService = services, m_pSendQueryTo = _device.TransmitBuffer
            });
        }

        public void Dispose()
        {
            _stand.Kill();
            _driver.Dispose();
        }

        [Theory]
        [InlineData(CModbusManager.TProtocolType.MODBUS_RTU)]
        [InlineData(CModbusManager.TProtocolType.MODBUS_ASCII)]
        public void ReadsInWireOrderAcrossSeveralRequests(CModbusManager.TProtocolType protocol)
        {
            // The protocol is set on both sides so that framing on send and parsing on receive
            // agree.
            _device._ProtocolType = _manager.m_pIo.m_ProtocolType = protocol;
            byte[] data = new byte[600];
            // 300 registers are 600 bytes, more than one Modbus read can return (at most 125
            // registers), so the manager must split the read and place each reply in order.
            fixed (byte* p = data) Assert.Equal(1, _manager.ReadRegisters(0, 300, p));
            Assert.Equal(_image, data);
        }

        [Fact]
        public void WritesReadBack()
        {
            byte[] data = { 0x12, 0x34, 0xAB, 0xCD };
            byte[] back = new byte[4];
            // Registers 140 and 141 carry the four bytes as two 16-bit registers; the read-back
            // must return them in the same order.
            fixed (byte* p = data) Assert.Equal(1, _manager.WriteRegisters(140, 2, p));
            fixed (byte* p = back) Assert.Equal(1, _manager.ReadRegisters(140, 2, p));
            Assert.Equal(data, back);
        }

        [Fact]
        public void AnRtuReplyWhoseFirstByteArrivesAloneIsStillRead()
        {
            // A listener on an ephemeral loopback port sits between the socket and the device
            // process, so the reply's timing can be controlled.
            TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            new Thread(() =>
            {
                using (TcpClient client = relay.AcceptTcpClient())
                using (TcpClient device = new TcpClient("127.0.0.1", _port))
                {
                    byte[] frame = new byte[300];
                    // The request is forwarded from a single read, on the assumption that a short
                    // RTU request arrives whole.
                    int n = client.GetStream().Read(frame, 0, frame.Length);
                    device.GetStream().Write(frame, 0, n);
                    // Reads at least 9 bytes, the RTU reply for two registers: address, function,
                    // count, four data bytes and a two-byte CRC (1+1+1+4+2 = 9).
                    for (n = 0; n < 9; ) n += device.GetStream().Read(frame, n, frame.Length - n);
                    // The first byte goes out alone and the rest 100 ms later, so the reader sees
                    // a one-byte first chunk and must keep reading to complete the frame.
                    client.GetStream().Write(frame, 0, 1);
                    Thread.Sleep(100);
                    client.GetStream().Write(frame, 1, n - 1);
                    // The connections stay open while the client reads, because leaving the using
                    // blocks closes them.
                    Thread.Sleep(500);
                }
            }) { IsBackground = true }.Start();
            // This socket replaces the one to the device, but the manager still uses the device's
            // buffers, so only the path changes.
            SocketEx socket = new SocketEx(_device._Services);
            Assert.Equal(1, socket.InitSocket("127.0.0.1", ((IPEndPoint)relay.LocalEndpoint).Port, 500, 1, true, 0));
            _device.SetSocket(socket);
            _device._ProtocolType = _manager.m_pIo.m_ProtocolType = CModbusManager.TProtocolType.MODBUS_RTU;

            byte[] data = new byte[4];
            fixed (byte* p = data) Assert.Equal(1, _manager.ReadRegisters(0, 2, p));
            Assert.Equal(new[] { _image[0], _image[1], _image[2], _image[3] }, data);
            relay.Stop();
        }

        [Fact]
        public void AnExceptionReplyFailsTheRead()
        {
            byte[] data = new byte[4];
            // Registers 299 and 300 run past the 300-register image, so the device answers with an
            // exception and ReadRegisters reports 0.
            fixed (byte* p = data) Assert.Equal(0, _manager.ReadRegisters(299, 2, p));
        }
    }
}
