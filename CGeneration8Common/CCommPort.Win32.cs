namespace CGeneration8Common;

using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Globals;

/// <summary>
/// The port's Win32 handles in the 32-bit layout the code reads by offset: the port handle at +0,
/// the read OVERLAPPED at +4 (its event at +20), the write OVERLAPPED at +24 (its event at +40).
/// </summary>
public struct TCommHandles
{
	public struct OVERLAPPED { public int Internal, InternalHigh, Offset, OffsetHigh, hEvent; }
	public int m_hPort;
	public OVERLAPPED m_Read, m_Write;
}

/// <summary>
/// The serial and modem I/O through kernel32 (Windows only). The constructor and Close of a port
/// that was never opened make no Win32 call, so TCP/UDP readers work everywhere.
/// </summary>
public partial class CCommPort
{
	private struct DCB
	{
		public int DCBlength, BaudRate, Flags;
		public short wReserved, XonLim, XoffLim;
		public byte ByteSize, Parity, StopBits, XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
		public short wReserved1;
	}

	private const int ERROR_IO_PENDING = 997;

	public unsafe CCommPort()
	{
		m_InBuffer = new byte[_MaxBufLen];
		m_pCommHandles = (TCommHandles*)Module1.@new((uint)sizeof(TCommHandles));
		*m_pCommHandles = default(TCommHandles);
		m_pCommHandles->m_hPort = -1;
		m_SyncEvent = new ManualResetEvent(true);
		m_StartEvent = new ManualResetEvent(false);
	}

	// Opens m_PortName for overlapped I/O with the stored frame parameters, raises DTR and RTS and
	// starts the receive thread.
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool Open()
	{
		if (m_ReadEvent == null)
		{
			m_ReadEvent = new ManualResetEvent(false);
		}
		// GENERIC_READ | GENERIC_WRITE, not shared, OPEN_EXISTING, FILE_FLAG_OVERLAPPED. A read returns
		// as soon as a byte is there, or after 100 ms with none; a write waits at most m_HardwareTout ms.
		int h = CreateFileA(AltName(m_PortName), 0xC0000000u, 0u, IntPtr.Zero, 3u, 0x40000000u, IntPtr.Zero);
		m_pCommHandles->m_hPort = h;
		uint[] timeouts = { uint.MaxValue, uint.MaxValue, 100u, 0u, (uint)m_HardwareTout };
		if (h == -1 || SetupComm(h, (uint)_MaxBufLen, (uint)_MaxBufLen) == 0 || !SetFrame() || SetCommTimeouts(h, timeouts) == 0 || PurgeComm(h, 15u) == 0)
		{
			SendTextMessageToUser(string.Format("Не удалось открыть {0}. Код {1}!", m_PortName, Module1.GetLastError()));
			if (h != -1)
			{
				Module1.CloseHandle(h);
				m_pCommHandles->m_hPort = -1;
			}
			return false;
		}
		if (m_pCommHandles->m_Read.hEvent == 0)
		{
			m_pCommHandles->m_Read.hEvent = CreateEventA(IntPtr.Zero, 1, 0, null);
			m_pCommHandles->m_Write.hEvent = CreateEventA(IntPtr.Zero, 1, 0, null);
		}
		ToggleDtr(On: true);
		ToggleRts(On: true);
		m_StartEvent.Reset();
		m_rxThread = new Thread(ReceiveThread) { Name = "CommPortRx", IsBackground = true };
		m_rxThread.Start();
		m_StartEvent.WaitOne(1000);
		m_Online = true;
		return true;
	}

	public TPortStatus IsPortAvailable()
	{
		int h = CreateFileA(AltName(m_PortName), 0xC0000000u, 0u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);
		if (h == -1)
		{
			// ERROR_FILE_NOT_FOUND: no such port; otherwise it is busy.
			return (Module1.GetLastError() == 2) ? TPortStatus.absent : TPortStatus.unavailable;
		}
		Module1.CloseHandle(h);
		return TPortStatus.available;
	}

	public void ControlFrameParams(int DataBits, TParity Parity, TStopBits StopBits)
	{
		if (DataBits != m_ByteSize || Parity != m_Parity || StopBits != m_StopBits)
		{
			m_ByteSize = DataBits;
			m_Parity = Parity;
			m_StopBits = StopBits;
			if (CheckPort())
			{
				SetFrame();
			}
		}
	}

	// Writes the DCB (Win32 numbers parity and stop bits as TParity, TStopBits); no flow control.
	private unsafe bool SetFrame()
	{
		DCB dcb = default(DCB);
		dcb.DCBlength = sizeof(DCB);
		if (GetCommState(m_pCommHandles->m_hPort, ref dcb) == 0)
		{
			return false;
		}
		dcb.BaudRate = m_BaudRate;
		dcb.Flags = (m_Parity == TParity.none) ? 1 : 3;
		dcb.ByteSize = (byte)m_ByteSize;
		dcb.Parity = (byte)m_Parity;
		dcb.StopBits = (byte)m_StopBits;
		return SetCommState(m_pCommHandles->m_hPort, ref dcb) != 0;
	}

	// Sends the bytes and waits until they are written. A new request starts a new reply frame.
	public unsafe void Send(byte* pOutBuffer, int Length)
	{
		m_RtuTotalRead = m_AsciiTotalRead = m_AsciiState = 0;
		int h = m_pCommHandles->m_hPort;
		uint written;
		if (WriteFile(h, pOutBuffer, (uint)Length, out written, &m_pCommHandles->m_Write) == 0 &&
			(Module1.GetLastError() != ERROR_IO_PENDING || GetOverlappedResult(h, &m_pCommHandles->m_Write, out written, 1) == 0))
		{
			SendTextMessageToUser(string.Format("{0}: ошибка передачи. Код {1}!", m_PortName, Module1.GetLastError()));
		}
	}

	public unsafe void MyClearCommError()
	{
		uint errors;
		if (CheckPort())
		{
			ClearCommError(m_pCommHandles->m_hPort, out errors, IntPtr.Zero);
		}
	}

	// Escapes to command mode ("+++" between one-second guard times) and hangs up.
	public unsafe void SetModemCommandMode()
	{
		if (!CheckPort())
		{
			return;
		}
		foreach (string text in new[] { "+++", "ATH0\r" })
		{
			Thread.Sleep(1100);
			fixed (byte* p = Encoding.ASCII.GetBytes(text))
			{
				Send(p, text.Length);
			}
		}
	}

	public unsafe int SimpleSendAndRecieve(byte[] OutBuffer, int PoketLength, int RepeatTimeout)
	{
		fixed (byte* p = OutBuffer)
		{
			return SimpleSendAndRecieve(p, PoketLength, RepeatTimeout);
		}
	}

	// Reads the port until the thread is aborted; a completed frame is left in m_InBuffer and
	// signalled by the read event; modem text is also checked for the modem's error answers.
	private unsafe void ReceiveThread()
	{
		byte* chunk = stackalloc byte[256];
		int h = m_pCommHandles->m_hPort;
		m_StartEvent.Set();
		fixed (byte* pIn = m_InBuffer)
		{
			for (;;)
			{
				uint n;
				if (ReadFile(h, chunk, 256u, out n, &m_pCommHandles->m_Read) == 0 &&
					(Module1.GetLastError() != ERROR_IO_PENDING || GetOverlappedResult(h, &m_pCommHandles->m_Read, out n, 1) == 0))
				{
					MyClearCommError();
					Thread.Sleep(10);
					continue;
				}
				bool done = false;
				m_SyncEvent.WaitOne(5000);
				m_SyncEvent.Reset();
				for (uint i = 0; i < n && !done; i++)
				{
					done = Collect(chunk[i]);
				}
				m_SyncEvent.Set();
				if (done)
				{
					SetReadEvent();
				}
				if (done && m_ProtocolType == TCommProtocolType.COMM__MODEM)
				{
					CheckModemAnswer(pIn, (uint)m_nBytesRead);
				}
			}
		}
	}

	// Adds a byte to the frame; true when the frame is complete. RTU (and DDD): raw bytes until the
	// last two are the CRC16 of the rest. ASCII: from ':' to LF, decoded from hex (the last byte is
	// the LRC). Modem: text up to a line end, past the modem's echo of the AT command.
	private bool Collect(byte b)
	{
		if (m_RtuTotalRead >= _MaxBufLen - 1 || m_AsciiTotalRead >= _MaxBufLen - 1)
		{
			m_RtuTotalRead = m_AsciiTotalRead = m_AsciiState = 0;
		}
		switch (m_ProtocolType)
		{
			case TCommProtocolType.COMM__ASCII:
				if (b == ':')
				{
					m_AsciiState = 1;
					m_AsciiTotalRead = 0;
				}
				else if (m_AsciiState != 0 && b == '\n')
				{
					m_AsciiState = 0;
					m_nBytesRead = m_AsciiTotalRead;
					return true;
				}
				else if (m_AsciiState != 0 && Uri.IsHexDigit((char)b))
				{
					// State 1 takes the high nibble, state 2 the low one.
					int v = Uri.FromHex((char)b);
					m_InBuffer[m_AsciiTotalRead] = (byte)((m_AsciiState == 1) ? (v << 4) : (m_InBuffer[m_AsciiTotalRead] | v));
					m_AsciiTotalRead += m_AsciiState - 1;
					m_AsciiState = 3 - m_AsciiState;
				}
				return false;
			case TCommProtocolType.COMM__MODEM:
				m_InBuffer[m_RtuTotalRead++] = b;
				m_InBuffer[m_RtuTotalRead] = 0;
				if (b != '\r' && b != '\n')
				{
					return false;
				}
				string[] lines = Encoding.ASCII.GetString(m_InBuffer, 0, m_RtuTotalRead).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				if (lines.Length == 0 || lines[lines.Length - 1].StartsWith("AT"))
				{
					return false;
				}
				break;
			default:
				m_InBuffer[m_RtuTotalRead++] = b;
				if (m_RtuTotalRead < 3 || Crc16(m_InBuffer, (uint)(m_RtuTotalRead - 2)) != BitConverter.ToUInt16(m_InBuffer, m_RtuTotalRead - 2))
				{
					return false;
				}
				break;
		}
		m_nBytesRead = m_RtuTotalRead;
		m_RtuTotalRead = 0;
		return true;
	}

	[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
	private static extern int CreateFileA(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
	[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
	private static extern int CreateEventA(IntPtr lpEventAttributes, int bManualReset, int bInitialState, string lpName);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern int SetupComm(int hFile, uint dwInQueue, uint dwOutQueue);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern int GetCommState(int hFile, ref DCB lpDCB);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern int SetCommState(int hFile, ref DCB lpDCB);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern int SetCommTimeouts(int hFile, uint[] lpCommTimeouts);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern int PurgeComm(int hFile, uint dwFlags);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern int ClearCommError(int hFile, out uint lpErrors, IntPtr lpStat);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern unsafe int ReadFile(int hFile, byte* lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, TCommHandles.OVERLAPPED* lpOverlapped);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern unsafe int WriteFile(int hFile, byte* lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, TCommHandles.OVERLAPPED* lpOverlapped);
	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern unsafe int GetOverlappedResult(int hFile, TCommHandles.OVERLAPPED* lpOverlapped, out uint lpNumberOfBytesTransferred, int bWait);
}
