/*
 * Lets a caller cancel a historic advise. Cancel marks every command of the item whose advise
 * answer is this object's answer as cancelled. Update does nothing.
 */
using System;
using System.Net.Sockets;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8
{
	#region Реализация интерфейсов
	internal class Advising : IHistoricAdvising
	{
		public IHistoricAdviseAnswer answer;
		DriverItem item;

		public Advising(DateTime startTime, DriverItem item, IHistoricAdviseAnswer answer)
		{
			this.item = item;
			this.answer = answer;
		}

		public void Cancel()
		{
			lock(item._clienCmd)
			{
				for(int i=0;i<item._clienCmd.GetCount();i++)
				{
					ClientCommand cmd = item._clienCmd.GetAt(i);
					lock(cmd)
					{
						// Matching compares answer references, and a matched command stays in the
						// list with only _is_cancelled set.
						if(cmd._advise_answer==answer) cmd._is_cancelled = true;
					}
				}
			}
		}

		public void Update(){}
	}
	#endregion
}
