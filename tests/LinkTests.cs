using System;
using System.Diagnostics;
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

        public LinkTests()
        {
            for (int i = 0; i < _image.Length; i++) _image[i] = (byte)(i * 7);
            int port = Harness.FreePort();
            _stand = Harness.StartDevice(port, (5, _image));
            Services services = new Services { Log = { Print = false } };
            _driver = new MainDriver(services);
            _device = new BasicDevice(new Options("X"), _driver, null, services, MainDriver.ProgTypes.SK264);
            _device._RepeatCnt = 1;
            _device.SetCommPort(new CommPortEx_2 { m_ConnectType = CCommPort.TConnectType.IPNetworkConnectTCP });
            SocketEx socket = new SocketEx(services);
            Assert.Equal(1, socket.InitSocket("127.0.0.1", port, 500, 1, true, 0));
            _device.SetSocket(socket);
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
            _device._ProtocolType = _manager.m_pIo.m_ProtocolType = protocol;
            byte[] data = new byte[600];
            fixed (byte* p = data) Assert.Equal(1, _manager.ReadRegisters(0, 300, p));
            Assert.Equal(_image, data);
        }

        [Fact]
        public void WritesReadBack()
        {
            byte[] data = { 0x12, 0x34, 0xAB, 0xCD };
            byte[] back = new byte[4];
            fixed (byte* p = data) Assert.Equal(1, _manager.WriteRegisters(140, 2, p));
            fixed (byte* p = back) Assert.Equal(1, _manager.ReadRegisters(140, 2, p));
            Assert.Equal(data, back);
        }

        [Fact]
        public void AnExceptionReplyFailsTheRead()
        {
            byte[] data = new byte[4];
            fixed (byte* p = data) Assert.Equal(0, _manager.ReadRegisters(299, 2, p));
        }
    }
}
