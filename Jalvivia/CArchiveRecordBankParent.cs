/*
 * Declares the bank contract behind SpeconDevice.IArchiveRecordBank: clear all records or one,
 * query availability, read a date or a raw record pointer, and mark a record available with its
 * date. Its own disposal releases nothing.
 */
using System;
using System.Runtime.CompilerServices;
using TChrono = Vkt8.TChrono;

namespace Jalvivia
{
	public abstract class CArchiveRecordBankParent : IDisposable, SpeconDevice.IArchiveRecordBank
	{
		public abstract void Clear();

		public abstract void ClearRecordNo(int No);

		public abstract int IsRecordAvalible(int No);

		public abstract unsafe TChrono* GetDate(TChrono* p0, int No);

		public abstract unsafe void* GetPtrOnRecordNo(int No);

		public abstract unsafe void SetRecordAvalible(int No, TChrono* pDate);

		public CArchiveRecordBankParent()
		{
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
