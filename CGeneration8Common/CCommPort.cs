/*
 * Wraps a serial or modem port kept in an unmanaged handle block, with a read event as the only
 * link to incoming data. A send-and-wait resets m_ReadEvent, sends, then waits on it for the given
 * timeout. Closing cancels pending I/O, stops the receive thread and drops DTR and RTS while the
 * port handle is still valid, and only then closes the handle and clears m_Online. Modem replies
 * are scanned for failure keywords that return the modem to command mode. Disposal closes the port
 * before freeing the handle block.
 */
namespace CGeneration8Common;

using System;
using System.Runtime.InteropServices;
using System.Threading;
using InSAT.MasterOpc.Common;
using Microsoft.VisualC;
using Globals;

public partial class CCommPort : IDisposable
{
	/// <summary>
	/// Buffer length in bytes; the same value sizes the CMapFile receive and transmit buffers.
	/// </summary>
	public static int _MaxBufLen = 2058;

	public enum TPortStatus
	{
		absent = -1,
		unavailable = 0,
		available = 1
	}

	public enum TCommProtocolType
	{
		COMM__ASCII,
		COMM__MODBUS_RTU,
		COMM__MODEM,
		COMM__DDD,
		COMMSizeProtocol
	}

	public enum TConnectType
	{
		DirectConnect,
		ModemConnect,
		IPNetworkConnectUDP,
		IPNetworkConnectTCP,
		MapFileConnect
	}

	public enum TParity
	{
		none,
		odd,
		even,
		mark,
		space
	}

	public enum TStopBits
	{
		one,
		onePointFive,
		two
	}

	public uint m_BytesToRead;

	/// <summary>
	/// Unmanaged handle block: its first int is the port handle, set to -1 once the port is closed,
	/// and the ints at byte offsets 20 and 40 hold further handles released with the block; each
	/// method here that uses it checks for null first.
	/// </summary>
	private unsafe TCommHandles* m_pCommHandles;

	public byte[] m_InBuffer;

	public int m_nBytesRead;

	public string m_PortName;

	public int m_BaudRate;

	public int m_ByteSize;

	public TParity m_Parity;

	public TStopBits m_StopBits;

	public IServices m_pServices;

	public TConnectType m_ConnectType;

	public int m_ModemConnected;

	public TCommProtocolType m_ProtocolType;

	public int m_HardwareTout;

	/// <summary>
	/// True while the port is open; Close acts only when it is set, and InternalClose clears it
	/// only after the port handle closes successfully.
	/// </summary>
	public bool m_Online;

	public ManualResetEvent m_SyncEvent;

	private int m_AsciiState;

	private int m_AsciiTotalRead;

	private DateTime m_AsciiLastReadTime;

	private int m_RtuTotalRead;

	private Thread m_rxThread;

	private ManualResetEvent m_StartEvent;

	/// <summary>
	/// Set through SetReadEvent, and reset before each send and after each wait so an old signal
	/// cannot satisfy the next wait.
	/// </summary>
	private ManualResetEvent m_ReadEvent;

	/// <summary>
	/// Closes the extra handles at offsets 20 and 40 when nonzero, frees the block and nulls the
	/// pointer, so a second call does nothing; the port handle itself is closed by InternalClose,
	/// which is why Dispose calls Close first.
	/// </summary>
	private unsafe void ReleaseCommHandles()
	{
		if (m_pCommHandles != null)
		{
			if (*(int*)((IntPtr)m_pCommHandles + 20) != 0)
			{
				Module1.CloseHandle(*(int*)((IntPtr)m_pCommHandles + 20));
			}
			if (*(int*)((IntPtr)m_pCommHandles + 40) != 0)
			{
				Module1.CloseHandle(*(int*)((IntPtr)m_pCommHandles + 40));
			}
			Module1.delete(m_pCommHandles);
			m_pCommHandles = null;
		}
	}

	/// <summary>
	/// Returns true only when a services object exists and the message went to its logger; with no
	/// services the message is dropped.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool SendTextMessageToUser(string message)
	{
		bool flag = false;
		if (m_pServices != null)
		{
			m_pServices.Logger.AddMessage(message);
			flag = true;
		}
		return flag;
	}

	public void Close()
	{
		if (m_Online)
		{
			InternalClose();
		}
	}

	/// <summary>
	/// Returns 1 without waiting when RepeatTimeout is 0; otherwise returns 1 if the read event is
	/// set within RepeatTimeout milliseconds, else 0. Reply data is not touched here.
	/// </summary>
	private unsafe int SimpleSendAndRecieve(byte* pOutBuffer, int PoketLength, int RepeatTimeout)
	{
		// Reset before sending so a signal left from an earlier exchange cannot end the wait at
		// once.
		ResetReadEvent();
		Send(pOutBuffer, PoketLength);
		int result;
		if (RepeatTimeout == 0)
		{
			result = 1;
		}
		else
		{
			int num = WaitForReadEvent(RepeatTimeout);
			// Cleared again so this exchange's signal does not carry into the next one.
			ResetReadEvent();
			result = num;
		}
		return result;
	}

	private unsafe void InternalClose()
	{
		MyClearCommError();
		if (m_pCommHandles == null)
		{
			return;
		}
		Module1.CancelIo(*(int*)m_pCommHandles);
		if (m_rxThread != null)
		{
			m_rxThread.Abort();
			// Waits up to 50 × 100 ms, about 5 seconds, for the aborted thread to end; if it is
			// still alive, closing goes on anyway.
			for (int i = 0; i < 50; i++)
			{
				m_rxThread.Join(100);
				if (!m_rxThread.IsAlive)
				{
					break;
				}
			}
		}
		ToggleDtr(On: false);
		ToggleRts(On: false);
		// CloseHandle returns nonzero on success.
		int reason = Module1.CloseHandle(*(int*)m_pCommHandles);
		if (reason != 0)
		{
			m_pServices.Logger.AddMessage(string.Format("{0} успешно закрыт!", m_PortName));
			*(int*)m_pCommHandles = -1;
			m_Online = false;
		}
		else
		{
			// On failure m_Online stays true, so a later Close tries again.
			m_pServices.Logger.AddMessage(string.Format("Не удалось закрыть {0}. Код {1}!", m_PortName, Module1.GetLastError()));
		}
	}

	/// <summary>
	/// Throws through CGlobals.ThrowFunction, which logs first, when the event has not been
	/// created.
	/// </summary>
	private void SetReadEvent()
	{
		if (m_ReadEvent != null)
		{
			m_ReadEvent.Set();
		}
		else
		{
			CGlobals.ThrowFunction("SetReadEvent", m_pServices);
		}
	}

	private void ResetReadEvent()
	{
		if (m_ReadEvent != null)
		{
			m_ReadEvent.Reset();
		}
		else
		{
			CGlobals.ThrowFunction("ResetReadEvent", m_pServices);
		}
	}

	/// <summary>
	/// Reads a NUL-terminated string from the first nonzero byte, skipping leading zeros; an
	/// all-zero buffer leaves it empty and nothing happens. The first keyword matched, in the order
	/// ERROR, BUSY, NO DIALTONE or NO DIAL TONE, NO CARRIER, logs a message, switches the modem to
	/// command mode and clears m_ModemConnected; other text is ignored.
	/// </summary>
	private unsafe void CheckModemAnswer(byte* pInBuffer, uint nBytesRead)
	{
		string value = null;
		value = "";
		for (uint num = 0u; num < nBytesRead; num++)
		{
			if (*((byte*)pInBuffer + num) != 0)
			{
				value = new string((sbyte*)((IntPtr)pInBuffer + (int)num));
				break;
			}
		}
		if (value.Length == 0)
		{
			return;
		}
		if (value.IndexOf("ERROR") != -1)
		{
			SendTextMessageToUser("От модема принято сообщение об ошибке: " + value);
			SetModemCommandMode();
			m_ModemConnected = 0;
		}
		else if (value.IndexOf("BUSY") != -1)
		{
			SendTextMessageToUser("Телефонная линия занята! Попробуйте повторить попытку позднее!");
			SetModemCommandMode();
			m_ModemConnected = 0;
		}
		else if (value.IndexOf("NO DIALTONE") != -1 || value.IndexOf("NO DIAL TONE") != -1)
		{
			SendTextMessageToUser("Нет гудка в линии!");
			SetModemCommandMode();
			m_ModemConnected = 0;
		}
		else if (value.IndexOf("NO CARRIER") != -1)
		{
			SendTextMessageToUser("Произошла потеря несущей\r\nВозможно, удаленный прибор разорвал связь!");
			SetModemCommandMode();
			m_ModemConnected = 0;
		}
	}

	/// <summary>
	/// Formats the modifier, a minutes:seconds:milliseconds stamp and each of the first length
	/// bytes as two hex digits, so bytes 1 and 255 become " 01 FF".
	/// </summary>
	private void HexBufferView(string Modifier, byte[] ar, int length)
	{
		string text = null;
		text = Modifier + " ";
		DateTime dateTime = DateTime.Now;
		DateTime now = DateTime.Now;
		DateTime now2 = DateTime.Now;
		text += $"{now2.Minute:d2}:{now.Second:d2}:{dateTime.Millisecond:d4}";
		text += " : ";
		for (int i = 0; i < length; i++)
		{
			string text2 = "";
			text2 = string.Format(" {0:X2}", ar[i]);
			text += text2;
		}
		text += "\r\n";
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private unsafe bool ToggleDtr([MarshalAs(UnmanagedType.U1)] bool On)
	{
		int num;
		if (On)
		{
			num = 5;
		}
		else
		{
			num = 6;
		}
		bool result;
		uint lastError;
		uint num2 = (uint)num;
		int num3;
		int num4;
		if (m_pCommHandles == null)
		{
			result = false;
		}
		else if (*(int*)m_pCommHandles == -1)
		{
			result = false;
		}
		else
		{
			result = true;
			for (num3 = 0; num3 < 2; num3++)
			{
				num4 = Module1.EscapeCommFunction(*(int*)m_pCommHandles, num2);
				if (num4 != 0)
				{
					break;
				}
				lastError = Module1.GetLastError();
				if (lastError == 995 && num3 == 0)
				{
					MyClearCommError();
					continue;
				}
				if (m_pServices != null)
				{
					m_pServices.Logger.AddMessage(string.Format("{0} SETDTR/CLRDTR command error!", m_PortName));
				}
				result = false;
				break;
			}
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private unsafe bool ToggleRts([MarshalAs(UnmanagedType.U1)] bool On)
	{
		int num;
		if (On)
		{
			num = 3;
		}
		else
		{
			num = 4;
		}
		bool result;
		uint lastError;
		uint num2 = (uint)num;
		int num3;
		int num4;
		if (m_pCommHandles == null)
		{
			result = false;
		}
		else if (*(int*)m_pCommHandles == -1)
		{
			result = false;
		}
		else
		{
			result = true;
			for (num3 = 0; num3 < 2; num3++)
			{
				num4 = Module1.EscapeCommFunction(*(int*)m_pCommHandles, num2);
				if (num4 != 0)
				{
					break;
				}
				lastError = Module1.GetLastError();
				if (lastError == 995 && num3 == 0)
				{
					MyClearCommError();
					continue;
				}
				if (m_pServices != null)
				{
					m_pServices.Logger.AddMessage(string.Format("{0} SETRTS/CLRRTS command error!", m_PortName));
				}
				result = false;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns 1 if the read event is signalled within timeout milliseconds, else 0; a missing
	/// event throws before the wait.
	/// </summary>
	private int WaitForReadEvent(int timeout)
	{
		bool flag = true;
		if (m_ReadEvent == null)
		{
			CGlobals.ThrowFunction("WaitForReadEvent", m_pServices);
		}
		int result = ((m_ReadEvent.WaitOne(timeout) == flag) ? 1 : 0);
		return result;
	}

	/// <summary>
	/// Builds a device path: drops one trailing colon and adds the \\.\ prefix unless the name
	/// already starts with a backslash, so "COM12:" becomes \\.\COM12.
	/// </summary>
	private string AltName(string s)
	{
		if (s.EndsWith(":"))
		{
			s = s.Substring(0, s.Length - 1);
		}
		string result;
		if (s.StartsWith("\\"))
		{
			result = s;
		}
		else
		{
			var testval = @"\\.\";
			result = $"{testval}{s}";
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private unsafe bool CheckPort()
	{
		bool result;
		if (m_pCommHandles == null)
		{
			result = false;
		}
		else
		{
			bool flag;
			if (*(int*)m_pCommHandles != -1)
			{
				flag = true;
			}
			else
			{
				flag = false;
			}
			result = flag;
		}
		return result;
	}

	/// <summary>
	/// Modbus-style CRC-16: starts at 0xFFFF, XORs each byte into the low byte while keeping the
	/// high byte, then shifts right eight times, XORing 0xA001 whenever the dropped bit was 1. Size
	/// 0 returns 0xFFFF; the single byte 0x00 gives 0x40BF.
	/// </summary>
	private ushort Crc16(byte[] Data, uint size)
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
	/// Close runs before ReleaseCommHandles because closing needs the handle block that the release
	/// frees.
	/// </summary>
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Close();
			ReleaseCommHandles();
		}
	}
	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
