/*
 * Holds one parameter request as public fields: a number, a float and a 16-bit value, a password,
 * an execution code and a result string, all zero or empty at construction. Disposing frees
 * nothing.
 */
using System;

namespace Jalvivia
{
	public class CAbstractParams : IDisposable
	{
		public uint m_ParNo;

		public float m_Value;

		public ushort m_ExtValue;

		public string m_Password;

		public uint m_Exe;

		public string m_Result;

		public CAbstractParams()
		{
			m_ParNo = 0u;
			m_Value = 0f;
			m_ExtValue = 0;
			m_Password = "";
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
