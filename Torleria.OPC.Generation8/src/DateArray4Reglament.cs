/*
 * Pairs a TimeSpan with an unknown flag, and keeps such entries in a typed ArrayList wrapper with
 * bounds-checked access by index.
 */
using System;
using System.Collections;

namespace Torleria.OPC.Generation8
{
	/// <summary>
	/// Summary description for DateArray4Reglament.
	/// </summary>
	public class DateArray4Reglament
	{
        public TimeSpan _date = TimeSpan.Zero;
        public Boolean _isUnknown;
		public DateArray4Reglament()
		{
			// A new entry is unknown, with _date at TimeSpan.Zero, until a caller sets both.
			_isUnknown = true;
		}
	}

	/// <summary>
	/// Массив даты
	/// </summary>
	public class DateArray4ReglamentArray
	{
		private ArrayList _cmdArray = new ArrayList();
		
		public DateArray4ReglamentArray()
		{
		}
		public void Add (DateArray4Reglament cmd)
		{
			_cmdArray.Add(cmd);
		}
		/// <summary>
		/// Valid indices are 0 to GetCount()-1. For example, with three entries both GetAt(3) and
		/// GetAt(-1) throw ArgumentOutOfRangeException.
		/// </summary>
		public DateArray4Reglament GetAt(int pos)
		{
			if(pos>=_cmdArray.Count||pos<0)
			{
				throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			}
			return ((DateArray4Reglament)_cmdArray[pos]);
		}
		public void SetAt(int pos, DateArray4Reglament cmd)
		{
			if(pos>=_cmdArray.Count||pos<0)
			{
				throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			}
			_cmdArray[pos] = cmd;
		}
		public int GetCount()
		{
			return _cmdArray.Count;
		}
		public void Remove(DateArray4Reglament d)
		{
			_cmdArray.Remove(d);
		}
		public void Clear()
		{
			_cmdArray.Clear();
		}
	}
}
