/*
 * Holds a command as six public fields: three unsigned codes, a float, an execution code and a
 * result string, all zero or empty at construction. Disposing frees nothing.
 */
using System;

namespace Jalvivia
{
	public class CManualManage : IDisposable
	{
		public uint m_MechType;

		public uint m_MechNo;

		public uint m_Cmd;

		public float m_Tout;

		public uint m_Exe;

		public string m_Result;

		public CManualManage()
		{
			m_MechType = 0u;
			m_MechNo = 0u;
			m_Cmd = 0u;
			m_Tout = 0f;
			m_Exe = 0u;
			m_Result = "";
		}

		private void ReleaseResources()
		{
		}

		protected virtual void Dispose(bool t)
		{
			if (t)
			{
				ReleaseResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
