/*
 * Wraps an ArrayList as a typed list of client commands. GetAt and SetAt throw
 * ArgumentOutOfRangeException for an index outside 0 to Count-1, and Remove of an absent command
 * does nothing. It has no locking of its own; Advising.Cancel locks the instance around its scan.
 */
using System;
using System.Collections;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8
{
	internal class ClientCommandArray
	{
		private ArrayList _cmdArray = new ArrayList();
		
		public ClientCommandArray()
		{
		}
		public void Add (ClientCommand cmd)
		{
			_cmdArray.Add(cmd);
		}
		public ClientCommand GetAt(int pos)
		{
			if(pos>=_cmdArray.Count||pos<0)
			{
				throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			}
			return ((ClientCommand)_cmdArray[pos]);
		}
		public void SetAt(int pos, ClientCommand cmd)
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
		public void Remove(ClientCommand d)
		{
			_cmdArray.Remove(d);
		}
		public void Clear()
		{
			_cmdArray.Clear();
		}
	}
}
