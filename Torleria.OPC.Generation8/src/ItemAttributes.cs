/*
 * Base attribute record tying a driver item to a byte flag, _IsArchiveItem, that starts at 0.
 */
using InSAT.OPC;			// OPC-сервер

namespace Torleria.OPC.Generation8
{
	/// <summary>
	/// A parameters of driver item 
	/// </summary>
	internal class ItemAttributes
	{
		#region Public attributes

		public DriverItem _DriverItem;

		public byte _IsArchiveItem;

		#endregion ( Public attributes )

		#region Public methods

		public ItemAttributes( DriverItem item )
		{
			_DriverItem   = item;
			_IsArchiveItem = 0;
		}

		public virtual ItemAttributes CopyTo()
		{
			// Always throws, using the item's device services; the subclasses here add their own
			// CopyTo overloads.
			throw new UserException("Метод CopyTo не должен был вызываться!",_DriverItem._device._Services);
		}

		#endregion ( Public methods )

	} // class ItemAttributes
}
