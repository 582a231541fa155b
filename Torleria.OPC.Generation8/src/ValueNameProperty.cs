/*
 * Acts as a child element of a driver item. It ignores writes, history reads and change notices,
 * takes no children, and hands the current-value read to the virtual OverrideRead. Both virtual
 * methods throw a UserException here, so a subclass has to override each one the host calls.
 */
using System;

using InSAT.MasterOpc.Common;
namespace Torleria.OPC.Generation8
{
	internal class ValueNameProperty : IDriverElement, IRuntimeElement
	{
		public DriverItem   _parent_item;
		public IItemCallback _callback;
		public ItemAttributes _iAttr;

		public bool _IsSended;

		#region IDriverElement Members
		public ValueNameProperty (DriverItem item, IItemCallback callback)
		{
			_parent_item = item;
			_callback = callback;
		}

		public virtual void UpdateProperty ()
		{
			// Building the exception reads _parent_item._device._Services, so the parent item and
			// its device must be non-null.
			throw new UserException("Метод UpdateProperty не должен был вызываться!",
				_parent_item._device._Services);
		}
		#endregion

		#region IRuntimeElement Members

		public void OnChange ()
		{
		}

		public void Write (object value, IWriteAnswer writing)
		{
		}

		public void Read (DateTime startTime, DateTime endTime, IHistorianReadAnswer reading)
		{
		}

		/// <summary>
		/// The explicit interface read forwards to OverrideRead so a subclass can supply the value.
		/// The public Read overload with a time range does nothing.
		/// </summary>
		void IRuntimeElement.Read (IReadAnswer reading)
		{
			OverrideRead(reading);
		}

		public virtual void OverrideRead (IReadAnswer reading)
		{
			throw new UserException("Метод OverrideRead не должен был вызываться!",
				_parent_item._device._Services);
		}
		#endregion

		/// <summary>
		/// Returns null because this element accepts no children.
		/// </summary>
		public IDriverElement AddChild (IElementOptions options, IItemCallback callback)
		{
			return null;
		}

		public void RemoveChild(IDriverElement element)
		{
		}

	}
}
