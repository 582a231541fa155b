using System;
using System.Runtime.CompilerServices;

namespace Jalvivia
{
	public class CArchiveManager : IDisposable
	{
		public unsafe TModbusDataRecord_SK601* m_pCurrentRecord;

		public CArchiveRecordBank m_pCurrentArchive;

		public CArchiveRecordBank m_pArchiveRegister;

		public CArchiveChangeBdRecordBank m_pArchiveChangeBd;

		public CArchiveAdminEventRecordBank m_pArchiveAdminEvent;

		public CArchiveRecordBank[] m_pArchiveNsArray;

		private unsafe void dtr_rec()
		{
			// Frees the current record, while the ten Ns banks are only zeroed. The array must
			// exist with at least ten entries.
			Module1.delete(m_pCurrentRecord);
			for (int i = 0; i < 10; i++)
			{
				if (m_pArchiveNsArray[i] != null)
				{
					m_pArchiveNsArray[i].Clear();
				}
			}
		}

		/// <summary>
		/// Banks left null are skipped, and the Ns array banks are not cleared here.
		/// </summary>
		public void Clear()
		{
			if (m_pCurrentArchive != null)
			{
				m_pCurrentArchive.Clear();
			}
			if (m_pArchiveRegister != null)
			{
				m_pArchiveRegister.Clear();
			}
			if (m_pArchiveChangeBd != null)
			{
				m_pArchiveChangeBd.Clear();
			}
			if (m_pArchiveAdminEvent != null)
			{
				m_pArchiveAdminEvent.Clear();
			}
		}

		protected virtual void Dispose(bool t)
		{
			if (t)
			{
				dtr_rec();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
