/*
 * Owns one device's archive storage: a single zeroed 1428-byte current record, current and
 * register banks, settings-change and admin-event banks, and ten more record banks in
 * m_pArchiveNsArray, all sized from CJalvivia.s_Map at construction. Clear empties only the four
 * named banks. Dispose runs ReleaseArchives, which frees the current record and disposes every
 * non-null bank.
 */
using System;
using System.Runtime.CompilerServices;
using CArchiveChangeBdRecordBank = GarbeRio.CArchiveChangeBdRecordBank;
using CArchiveAdminEventRecordBank = GarbeRio.CArchiveAdminEventRecordBank;

namespace Jalvivia
{
	public class CArchiveManager : IDisposable
	{
		/// <summary>
		/// 1428 bytes, the same size as one record slot in CArchiveRecordBank; it is freed with
		/// Module1.delete when the manager is disposed.
		/// </summary>
		public unsafe TModbusDataRecord_SK601* m_pCurrentRecord;

		public CArchiveRecordBank m_pCurrentArchive;

		public CArchiveRecordBank m_pArchiveRegister;

		public CArchiveChangeBdRecordBank m_pArchiveChangeBd;

		public CArchiveAdminEventRecordBank m_pArchiveAdminEvent;

		public CArchiveRecordBank[] m_pArchiveNsArray;

		/// <summary>
		/// Each bank holds as many records as the device's archive window (CJalvivia.s_Map); the
		/// settings-change and admin-event banks are the SK-264's (date and 86-byte text); the
		/// current record starts zeroed.
		/// </summary>
		public unsafe CArchiveManager()
		{
			m_pCurrentRecord = (TModbusDataRecord_SK601*)Module1.memset(Module1.@new(1428), 0, 1428);
			m_pCurrentArchive = new CArchiveRecordBank(CJalvivia.s_Map.m_RecordCnt);
			m_pArchiveRegister = new CArchiveRecordBank(CJalvivia.s_Map.m_RecordCnt);
			m_pArchiveChangeBd = new CArchiveChangeBdRecordBank(CJalvivia.s_Map.m_EventCnt);
			m_pArchiveAdminEvent = new CArchiveAdminEventRecordBank(CJalvivia.s_Map.m_EventCnt);
			// Ten banks, the same count as the fixed loop bound in ReleaseArchives.
			m_pArchiveNsArray = new CArchiveRecordBank[10];
			for (int i = 0; i < 10; i++)
			{
				m_pArchiveNsArray[i] = new CArchiveRecordBank(CJalvivia.s_Map.m_RecordCnt);
			}
		}

		private unsafe void ReleaseArchives()
		{
			// Frees the current record and disposes the banks. The array must exist with at least
			// ten entries.
			Module1.delete(m_pCurrentRecord);
			// Only this pointer is nulled; the bank fields keep their references after their
			// Dispose calls.
			m_pCurrentRecord = null;
			for (int i = 0; i < 10; i++)
			{
				if (m_pArchiveNsArray[i] != null)
				{
					m_pArchiveNsArray[i].Dispose();
				}
			}
			if (m_pCurrentArchive != null)
			{
				m_pCurrentArchive.Dispose();
			}
			if (m_pArchiveRegister != null)
			{
				m_pArchiveRegister.Dispose();
			}
			if (m_pArchiveChangeBd != null)
			{
				m_pArchiveChangeBd.Dispose();
			}
			if (m_pArchiveAdminEvent != null)
			{
				m_pArchiveAdminEvent.Dispose();
			}
		}

		/// <summary>
		/// The ten banks in m_pArchiveNsArray and the current record keep their contents.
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
				ReleaseArchives();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
