namespace Globals;

using System;
using InSAT.MasterOpc.Common;

/// <summary>
/// Builds Modbus requests in the device's transmit buffer, sends them through m_pSendQueryTo (the
/// device's TransmitBuffer) and checks the answers. Register bytes are handed back in wire order;
/// the device code converts them.
/// </summary>
public unsafe class CModbusManager
{
    public delegate int SendQueryTo();

    public enum TProtocolType
    {
        MODBUS_RTU,
        MODBUS_ASCII
    }

    public enum TParityType
    {
        NONE,
        ODD,
        EVEN,
        MARK,
        SPACE
    }

    public enum TStopbitsType
    {
        STOPBITSTYPE_1,
        STOPBITSTYPE_1_5,
        STOPBITSTYPE_2
    }

    public enum TModbusType
    {
        MODBUS,                 // "Modbus 0x03, 0x10"
        NOTSTANDARD,            // "Нестандартные 0x41, 0x42"
        NOTSTANDARDCHARTYPE,    // "Нестандартная 0x43"
        LOGINMODBUS             // "Нестандартная 0x44"
    }

    public class TIOParameters
    {
        public byte[] m_RxBinBuf;
        public byte[] m_TxBinBuf;
        public CIntWraper m_RxBinLen;
        public CIntWraper m_TxBinLen;
        public CIntWraper m_IsConnected;
        public byte m_NetNum;
        public TProtocolType m_ProtocolType;
        public TModbusType m_ModbusType;
        public IServices m_pService;
        public SendQueryTo m_pSendQueryTo;
    }

    public const int MaxReadRegs = 125;
    public const int MaxWriteRegs = 123;

    public TIOParameters m_pIo;

    public CModbusManager(TIOParameters pIo)
    {
        m_pIo = pIo;
    }

    /// <summary>
    /// The device's own type name, or its type code when the device gave no name.
    /// </summary>
    public string GetStrDeviceName(ushort code, string name)
    {
        return name.Length > 0 ? name : string.Format("Тип устройства {0}", code);
    }

    private byte ReadFunction()
    {
        switch (m_pIo.m_ModbusType)
        {
            case TModbusType.NOTSTANDARD: return 0x41;
            case TModbusType.NOTSTANDARDCHARTYPE: return 0x43;
            case TModbusType.LOGINMODBUS: return 0x44;
            default: return 0x03;
        }
    }

    private byte WriteFunction()
    {
        return (byte)(m_pIo.m_ModbusType == TModbusType.NOTSTANDARD ? 0x42 : 0x10);
    }

    /// <summary>
    /// Reads RegCount registers from StartReg into pDest (2 bytes a register, wire order), split into
    /// requests of at most 125 registers. 1 = done, 0 = no valid answer.
    /// </summary>
    public int ReadRegisters(ushort StartReg, int RegCount, byte* pDest)
    {
        while (RegCount > 0)
        {
            int n = Math.Min(RegCount, MaxReadRegs);
            byte[] tx = m_pIo.m_TxBinBuf;
            tx[2] = (byte)(StartReg >> 8);
            tx[3] = (byte)StartReg;
            tx[4] = (byte)(n >> 8);
            tx[5] = (byte)n;
            int data = Query(ReadFunction(), 6);
            if (data < 0 || m_pIo.m_RxBinBuf[2] != n * 2 || data != 1 + n * 2)
            {
                return 0;
            }
            for (int i = 0; i < n * 2; i++)
            {
                pDest[i] = m_pIo.m_RxBinBuf[3 + i];
            }
            pDest += n * 2;
            StartReg += (ushort)n;
            RegCount -= n;
        }
        return 1;
    }

    /// <summary>
    /// Writes RegCount registers from pSrc (wire order) at StartReg, in requests of at most 123
    /// registers. 1 = done, 0 = no valid answer.
    /// </summary>
    public int WriteRegisters(ushort StartReg, int RegCount, byte* pSrc)
    {
        while (RegCount > 0)
        {
            int n = Math.Min(RegCount, MaxWriteRegs);
            byte[] tx = m_pIo.m_TxBinBuf;
            tx[2] = (byte)(StartReg >> 8);
            tx[3] = (byte)StartReg;
            tx[4] = (byte)(n >> 8);
            tx[5] = (byte)n;
            tx[6] = (byte)(n * 2);
            for (int i = 0; i < n * 2; i++)
            {
                tx[7 + i] = pSrc[i];
            }
            if (Query(WriteFunction(), 7 + n * 2) != 4)
            {
                return 0;
            }
            pSrc += n * 2;
            StartReg += (ushort)n;
            RegCount -= n;
        }
        return 1;
    }

    /// <summary>
    /// Frames [address][function][data, already at offset 2][CRC lo][CRC hi] and sends it; for
    /// ASCII the transport replaces the CRC with the LRC. Returns the count of answer bytes
    /// between the function code and the trailer, or -1 when there is no valid answer (link
    /// failure, other address or function, exception reply).
    /// </summary>
    private int Query(byte Function, int Length)
    {
        byte[] tx = m_pIo.m_TxBinBuf;
        byte[] rx = m_pIo.m_RxBinBuf;
        tx[0] = m_pIo.m_NetNum;
        tx[1] = Function;
        ushort crc = Torleria.OPC.Generation8.Service.Crc16(tx, (ulong)Length);
        tx[Length] = (byte)crc;
        tx[Length + 1] = (byte)(crc >> 8);
        m_pIo.m_TxBinLen.m_Value = Length + 2;
        m_pIo.m_RxBinLen.m_Value = 0;
        if (m_pIo.m_pSendQueryTo() != 1)
        {
            return -1;
        }
        int trailer = (m_pIo.m_ProtocolType == TProtocolType.MODBUS_ASCII) ? 1 : 2;
        int len = m_pIo.m_RxBinLen.m_Value - trailer;
        if (len < 3 || rx[0] != m_pIo.m_NetNum)
        {
            return -1;
        }
        if (rx[1] == (Function | 0x80))
        {
            CGlobals.AddLogMessage(string.Format("Устройство №{0} ответило исключением {1} на функцию 0x{2:X2}", m_pIo.m_NetNum, rx[2], Function), m_pIo.m_pService);
            return -1;
        }
        return (rx[1] == Function) ? len - 2 : -1;
    }
}
