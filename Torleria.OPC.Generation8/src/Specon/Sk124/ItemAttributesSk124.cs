using System;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8.Specon.Sk124
{
	/// <summary>
	/// Summary description for ItemAttibutesSk124.
	/// </summary>
	internal class ItemAttributesSk124 : ItemAttributes
	{
		/// <summary>
		/// Archive type defaults to Arch_3600 and the source name to SIZE until the item is
		/// configured.
		/// </summary>
		public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
        public MelleTro.BIG_SOURCE_NAME _bigSourceName = MelleTro.BIG_SOURCE_NAME.SIZE;
		public Int32 _ItemType;
		public Int32 _ItemNumber;
		public Int32 _ArchNsFileNum;
		public Boolean _WriteEnable;
				public Object _value;
		
		public ItemAttributesSk124(DriverItem item) : base(item)
		{
		}
		/// <summary>
		/// Copies only the driver item reference to dest; the other fields stay unchanged.
		/// </summary>
		public void CopyTo(ItemAttributesSk124 dest)
		{
			dest._DriverItem = _DriverItem;
		}
	}
}
