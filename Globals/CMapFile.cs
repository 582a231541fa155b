/*
 * Exchanges frames through a memory-mapped view and a background receive thread. InitMap tears
 * down any earlier session, recreates the quit, thread-ready and fix events, calls
 * InitEnulatorMapFile and starts the receive thread, then blocks until the thread-ready event is
 * signalled. SendAndRecieve copies a request into m_TxBuf, repeats the exchange up to a retry
 * count and checks each reply against a protocol-specific checksum. UnInitEnulatorMapFile, also
 * reached from Dispose, signals the quit event, stops the thread and releases the handles and the
 * view.
 */
namespace Globals;

using System;
using System.Runtime.InteropServices;
using System.Threading;
using InSAT.MasterOpc.Common;
using Microsoft.VisualC;

public partial class CMapFile : IDisposable
{
    public enum TMapProtocolType
    {
        MAP__ASCII,
        MAP__MODBUS_RTU,
        MAP__MODEM,
        MAP__DDD,
        MAPSizeProtocol
    }

    public unsafe void* m_hEmulatorMapFile;

    public unsafe TEmulatorMapViewFile* m_pEmulatorMapFile;

    public int m_EmulatorOwnIndex;

    public FixForm m_pFixForm;

    public unsafe void* m_QuitRecieve;

    public unsafe void* m_IsThread;

    public unsafe void* m_FixEvent;

    public unsafe void* m_pEventRead;

    public unsafe void* m_pEventReadThreadNotBusy;

    public Thread m_rxThread;

    public IServices m_pIServices;

    public TMapProtocolType m_ProtocolType;

    public string m_pFileName;

    public unsafe HWND__* m_QwnhWnd;

    public byte[] m_RxBuf;

    public ushort m_RxLength;

    public byte[] m_TxBuf;

    public ushort m_TxLength;

    /// <summary>
    /// Both events are manual-reset, from the second argument 1; m_pEventRead starts unsignalled
    /// and m_pEventReadThreadNotBusy starts signalled.
    /// </summary>
    public unsafe CMapFile(IServices pIServices)
    {
        m_pFileName = "*****";
        m_pIServices = pIServices;
        m_hEmulatorMapFile = null;
        m_pEmulatorMapFile = null;
        m_EmulatorOwnIndex = -1;
        m_pFixForm = new FixForm();
        m_QuitRecieve = null;
        m_IsThread = null;
        m_FixEvent = null;
        m_pEventRead = Module1.CreateEventA(null, 1, 0, null);
        m_pEventReadThreadNotBusy = Module1.CreateEventA(null, 1, 1, null);
        m_ProtocolType = TMapProtocolType.MAP__MODBUS_RTU;
        m_QwnhWnd = null;
        m_RxBuf = new byte[2058];
        m_TxBuf = new byte[2058];
    }

    private void ReleaseMapFile()
    {
        UnInitEnulatorMapFile();
    }

    /// <summary>
    /// Each of the three events is auto-reset, from the second argument 0, and starts unsignalled.
    /// Always returns 1.
    /// </summary>
    public unsafe int InitMap(string pFileName, TMapProtocolType ProtocolType)
    {
        UnInitEnulatorMapFile();
        if (m_QuitRecieve != null)
        {
            Module1.CloseHandle(m_QuitRecieve);
        }
        m_QuitRecieve = Module1.CreateEventA(null, 0, 0, null);
        if (m_IsThread != null)
        {
            Module1.CloseHandle(m_IsThread);
        }
        m_IsThread = Module1.CreateEventA(null, 0, 0, null);
        if (m_FixEvent != null)
        {
            Module1.CloseHandle(m_FixEvent);
        }
        m_FixEvent = Module1.CreateEventA(null, 0, 0, null);
        // Reset to the no-view state before InitEnulatorMapFile runs.
        m_hEmulatorMapFile = null;
        m_pEmulatorMapFile = null;
        m_EmulatorOwnIndex = -1;
        InitEnulatorMapFile(pFileName, ProtocolType);
        m_rxThread = new Thread(StartReceiveThread);
        m_rxThread.Name = "MapFileRx";
        m_rxThread.Priority = ThreadPriority.Normal;
        // Foreground thread: the process cannot exit while it runs.
        m_rxThread.IsBackground = false;
        m_rxThread.Start();
        Module1.Sleep(50u);
        // Waits with no timeout, since uint.MaxValue is INFINITE, so InitMap hangs unless
        // m_IsThread gets signalled.
        Module1.WaitForSingleObject(m_IsThread, uint.MaxValue);
        Module1.Sleep(50u);
        int result = 1;
        return result;
    }

    /// <summary>
    /// Signals the quit event, gives the thread 150 ms, then aborts it and waits up to 5 seconds;
    /// m_rxThread is cleared only if the thread stopped. Handles are closed and nulled so the
    /// method can run again, as InitMap does first. Always returns 1.
    /// </summary>
    public unsafe int UnInitEnulatorMapFile()
    {
        if (m_QuitRecieve != null)
        {
            Module1.SetEvent(m_QuitRecieve);
        }
        Module1.Sleep(150u);
        if (m_rxThread != null)
        {
            m_rxThread.Abort();
            for (int i = 0; i < 50; i++)
            {
                m_rxThread.Join(100);
                if (!m_rxThread.IsAlive)
                {
                    m_rxThread = null;
                    break;
                }
            }
        }
        if (m_IsThread != null)
        {
            Module1.CloseHandle(m_IsThread);
            m_IsThread = null;
        }
        if (m_hEmulatorMapFile != null)
        {
            Module1.CloseHandle(m_hEmulatorMapFile);
            m_hEmulatorMapFile = null;
        }
        if (m_FixEvent != null)
        {
            Module1.CloseHandle(m_FixEvent);
            m_FixEvent = null;
        }
        if (m_QuitRecieve != null)
        {
            Module1.CloseHandle(m_QuitRecieve);
            m_QuitRecieve = null;
        }
        if (m_pEmulatorMapFile != null)
        {
            // Zeroes this instance's 6-byte slot, indexed by m_EmulatorOwnIndex from byte offset
            // 2060 of the view, before unmapping; index 2 clears bytes 2072 to 2077.
            Module1.memset((byte*)m_pEmulatorMapFile + 2060 + m_EmulatorOwnIndex * 6, 0, 6u);
            Module1.UnmapViewOfFile(m_pEmulatorMapFile);
            m_pEmulatorMapFile = null;
        }
        int result = 1;
        return result;
    }

    /// <summary>
    /// Returns 1 for a reply that passes the check, or for any reply when CheckCrc is false.
    /// Returns -1 for a reply shorter than 2 bytes or a bad checksum on the last attempt, and 0
    /// when no attempt got a reply or RepeatCounter is 0 or less. With RepeatCounter 3, a bad
    /// checksum on attempt 1 retries, and a good one on attempt 2 returns 1.
    /// </summary>
    public unsafe int SendAndRecieve(byte[] OutBuffer, int PoketLength, byte[] InBuffer, CIntWraper nBytesRead, int RepeatTimeout, int RepeatCounter, [MarshalAs(UnmanagedType.U1)] bool CheckCrc)
    {
        if (PoketLength > m_TxBuf.Length)
        {
            CGlobals.ThrowFunction("Runtime error! Globals::CMapFile::SendAndRecieve (1)!", m_pIServices);
        }
        Array.Copy(OutBuffer, m_TxBuf, PoketLength);
        m_TxLength = (ushort)PoketLength;
        for (int i = 0; i < RepeatCounter; i++)
        {
            // Zero means no reply within RepeatTimeout; the attempt is spent and the next one
            // calls it again.
            if (SendMessageEmulatorMap((uint)RepeatTimeout) == 0)
            {
                continue;
            }
            if (m_RxLength > InBuffer.Length)
            {
                CGlobals.ThrowFunction("Runtime error! Globals::CMapFile::SendAndRecieve (2)!", m_pIServices);
            }
            Array.Copy(m_RxBuf, InBuffer, m_RxLength);
            // Set before the check, so the caller sees the length even when the result is -1.
            nBytesRead.m_Value = m_RxLength;
            if (!CheckCrc)
            {
                return 1;
            }
            if (m_RxLength < 2)
            {
                return -1;
            }
            int num = 0;
            switch (m_ProtocolType)
            {
                case TMapProtocolType.MAP__ASCII:
                    {
                        // The ASCII check reads the frame length, a ushort at offset 2058, and the
                        // bytes straight from the mapped view rather than m_RxBuf: the last byte
                        // must equal Crc over the bytes before it.
                        byte b = *(byte*)((IntPtr)m_pEmulatorMapFile + (*(ushort*)((IntPtr)m_pEmulatorMapFile + 2058) - 1));
                        byte b2 = Crc((byte*)m_pEmulatorMapFile, unchecked((ushort)(*(ushort*)((IntPtr)m_pEmulatorMapFile + 2058) - 1)));
                        num = ((b2 == b) ? 1 : (-1));
                        break;
                    }
                case TMapProtocolType.MAP__MODBUS_RTU:
                    {
                        ushort num2 = Crc16(m_RxBuf, m_RxLength - 2u);
                        // The received CRC is the last two bytes read with BitConverter, which
                        // uses machine byte order; on a little-endian machine that is low byte
                        // first.
                        ushort num3 = BitConverter.ToUInt16(m_RxBuf, m_RxLength - 2);
                        num = ((num2 == num3) ? 1 : (-1));
                        break;
                    }
                default:
                    CGlobals.ThrowFunction("Runtime error! Globals::CMapFile::SendAndRecieve (3)!", m_pIServices);
                    break;
            }
            if (num == 1)
            {
                return num;
            }
            if (i == RepeatCounter - 1)
            {
                return -1;
            }
        }
        return 0;
    }

    public void StartReceiveThread()
    {
        ReceiveThread();
    }

    /// <summary>
    /// Copies nBytesRead bytes from unmanaged memory into a new array and logs it as an input
    /// frame; m_pIServices must not be null here.
    /// </summary>
    public unsafe void CharsRecieved(byte* pBuf, ushort nBytesRead)
    {
        byte[] array = null;
        string message = null;
        array = new byte[nBytesRead];
        IntPtr destination;
        IntPtr source = new IntPtr(pBuf);
        destination=source;
        Marshal.Copy(destination, array, 0, nBytesRead);
        message = $"Recieve {nBytesRead} bytes on MAP \"{m_pFileName}\"";
        m_pIServices.Logger.AddFrame(array, FrameKind.chkInput, message);
    }

    /// <summary>
    /// Same as CharsRecieved, but logs the Length bytes as an output frame.
    /// </summary>
    public unsafe void CharsTransmitted(byte* pBuf, ushort Length)
    {
        byte[] array = null;
        string message = null;
        array = new byte[Length];
        IntPtr destination;
        IntPtr source = new IntPtr(pBuf);
        destination=source;
        Marshal.Copy(destination, array, 0, Length);
        message = $"Send {Length} bytes on MAP \"{m_pFileName}\"";
        m_pIServices.Logger.AddFrame(array, FrameKind.chkOutput, message);
    }

    /// <summary>
    /// 8-bit sum of the bytes, negated in two's complement, so sum plus result is 0 modulo 256;
    /// bytes 0x10 0x20 give 0xD0.
    /// </summary>
    public unsafe byte Crc(byte* pSrc, ushort length)
    {
        ushort num = 0;
        byte b = 0;
        for (num = 0; num < length; num = (ushort)(num + 1))
        {
            b = (byte)(b + *((byte*)pSrc + num));
        }
        b = (byte)(~b + 1);
        return b;
    }

    /// <summary>
    /// Same CRC-16 as in CCommPort, with initial 0xFFFF and reflected polynomial 0xA001;
    /// SendAndRecieve runs it over all but the last two reply bytes.
    /// </summary>
    public ushort Crc16(byte[] Data, uint size)
    {
        ushort num = 65535;
        byte b;
        int num2 = 0;
        for (uint num3 = size; num3 > 0; num3--)
        {
            num = (ushort)((num / 256) * 256 + ((int)num % 256 ^ (int)Data[num2++]));
            for (b = 0; b < 8; b = (byte)(b + 1))
            {
                if ((num & 1) == 1)
                {
                    num = (ushort)((num >> 1) ^ 0xA001);
                }
                else
                {
                    num = (ushort)((uint)num >> 1);
                }
            }
        }
        return num;
    }

    /// <summary>
    /// ReleaseMapFile stops the thread and frees the handles and the view through
    /// UnInitEnulatorMapFile.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseMapFile();
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

}
