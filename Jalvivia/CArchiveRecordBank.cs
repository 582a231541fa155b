/*
 * Keeps up to m_MaxRecCnt archive records in three parallel native buffers: 1428-byte record
 * slots, one availability byte per slot and one 6-byte date per slot, all allocated and zeroed by
 * the constructor. SetRecordAvalible marks slot No and stores its date. IsRecordAvalible, GetDate
 * and GetPtrOnRecordNo read a slot back, and ClearRecordNo and Clear zero one slot or all of them.
 */
using System.Runtime.CompilerServices;
using TChrono = Vkt8.TChrono;

namespace Jalvivia
{
	public partial class CArchiveRecordBank : CArchiveRecordBankParent
	{
		public int m_MaxRecCnt;

		public unsafe TModbusDataRecord_SK601* m_pRecord;

		public unsafe byte* m_pIsAvalible;

		public unsafe TChrono* m_pDate;

		public unsafe CArchiveRecordBank(int MaxRecCnt)
		{
			bool d = false;
			try
			{
				m_MaxRecCnt = MaxRecCnt;
				int num = m_MaxRecCnt;
				int num2;
				// 3007680 is the largest count whose size fits in 32 bits, because 3007680 × 1428
				// = 4294967040. The int product can wrap, but the uint cast restores it. Larger
				// counts, and negative ones, which compare as huge uints, give -1, which is passed
				// on as 4294967295.
				if ((uint)num <= 3007680u)
				{
					num2 = num * 1428;
				}
				else
				{
					num2 = -1;
				}
				TModbusDataRecord_SK601* pRecord = (TModbusDataRecord_SK601*)Module1.@new((uint)num2);
				m_pRecord = pRecord;
				byte* pIsAvalible = (byte*)Module1.@new((uint)m_MaxRecCnt);
				m_pIsAvalible = pIsAvalible;
				num = m_MaxRecCnt;
				int num3;
				// The same bound for the 6-byte dates: 715827882 × 6 = 4294967292.
				if ((uint)num <= 715827882u)
				{
					num3 = num * 6;
				}
				else
				{
					num3 = -1;
				}
				TChrono* pDate = (TChrono*)Module1.@new((uint)num3);
				m_pDate = pDate;
				Clear();
				d = true;
			}
			finally
			{
				// If any step throws before d is set, the base Dispose(true) runs here.
				if (!d)
				{
					base.Dispose(true);
				}
			}
		}

		private unsafe void ReleaseBuffers()
		{
			if (m_pRecord != null)
			{
				Module1.delete(m_pRecord);
				m_pRecord = null;
			}
			if (m_pIsAvalible != null)
			{
				Module1.delete(m_pIsAvalible);
				m_pIsAvalible = null;
			}
			if (m_pDate != null)
			{
				Module1.delete(m_pDate);
				m_pDate = null;
			}
		}

		public override unsafe void Clear()
		{
			if (m_pRecord != null)
			{
				Module1.memset((void*)m_pRecord, 0, (uint)(m_MaxRecCnt * 1428));
			}
			if (m_pIsAvalible != null)
			{
				Module1.memset(m_pIsAvalible, 0, (uint)m_MaxRecCnt);
			}
			if (m_pDate != null)
			{
				Module1.memset(m_pDate, 0, (uint)(m_MaxRecCnt * 6));
			}
		}

		public override unsafe void ClearRecordNo(int No)
		{
			// A missing buffer or No ≥ m_MaxRecCnt makes this a no-op. IsRecordAvalible returns 0
			// and GetPtrOnRecordNo returns null under the same test.
			if (m_pRecord == null || m_pIsAvalible == null || m_pDate == null || No >= m_MaxRecCnt)
			{
				return;
			}
			Module1.memset(m_pRecord + No, 0, 1428u);
			byte* pIsAvalible = m_pIsAvalible + No;
			*pIsAvalible = 0;
			Module1.memset(m_pDate + No, 0, 6u);
		}

		public override unsafe int IsRecordAvalible(int No)
		{
			if (m_pRecord == null || m_pIsAvalible == null || m_pDate == null || No >= m_MaxRecCnt)
			{
				return 0;
			}
			return m_pIsAvalible[No];
		}

		public override unsafe void* GetPtrOnRecordNo(int No)
		{
			if (m_pRecord == null || m_pIsAvalible == null || m_pDate == null || No >= m_MaxRecCnt)
			{
				return null;
			}
			return (void*)(m_pRecord + No);
		}

		public override unsafe TChrono* GetDate(TChrono* p0, int No)
		{
			*p0 = m_pDate[No];
			return p0;
		}

		public override unsafe void SetRecordAvalible(int No, TChrono* pDate)
		{
			m_pIsAvalible[No] = 1;
			m_pDate[No] = *pDate;
		}

		protected override void Dispose(bool t)
		{
			if (t)
			{
				try
				{
					ReleaseBuffers();
				}
				finally
				{
					// The finally still runs the base cleanup when freeing a buffer throws.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
