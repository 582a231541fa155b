namespace CGeneration8Common;

using System;
using System.Threading;

// TEMPORARY declarations so the link layer compiles; the serial-port work is being written.
public struct TCommHandles { public int m_hPort; }

public partial class CCommPort
{
	public CCommPort()
	{
		m_InBuffer = new byte[_MaxBufLen];
		m_SyncEvent = new ManualResetEvent(true);
		m_StartEvent = new ManualResetEvent(false);
	}

	public bool Open() { throw new NotImplementedException(); }
	public TPortStatus IsPortAvailable() { throw new NotImplementedException(); }
	public void ControlFrameParams(int DataBits, TParity Parity, TStopBits StopBits) { }
	public unsafe void Send(byte* pOutBuffer, int Length) { throw new NotImplementedException(); }
	public void MyClearCommError() { }
	public void SetModemCommandMode() { }
	public unsafe int SimpleSendAndRecieve(byte[] OutBuffer, int PoketLength, int RepeatTimeout)
	{
		fixed (byte* p = OutBuffer) { return SimpleSendAndRecieve(p, PoketLength, RepeatTimeout); }
	}
}
