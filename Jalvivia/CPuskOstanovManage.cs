/*
 * Holds a password, a command code and a result string, all empty or zero at construction.
 * Disposing frees nothing.
 */
using System;

namespace Jalvivia
{
	public class CPuskOstanovManage : IDisposable
	{
		public string m_Password;

		public uint m_Cmd;

		public string m_Result;

		public CPuskOstanovManage()
		{
			m_Password = "";
			m_Cmd = 0u;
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
