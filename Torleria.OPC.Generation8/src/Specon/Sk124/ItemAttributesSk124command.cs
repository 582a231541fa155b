/*
 * Bundles an attribute collection with a minimum interval and a last-time stamp; construction
 * calls TotalClear, which leaves the collection empty and both time values at zero.
 */
using System;

namespace Torleria.OPC.Generation8.Specon.Sk124
{
    class ItemAttributesSK124Command
    {
        public ItemAttributesSk124Array _AttributesArray;

        public TimeSpan _MinInterval;
        public DateTime _LastTime;

        public ItemAttributesSK124Command()
        {
            _AttributesArray = new ItemAttributesSk124Array();
            TotalClear();
        }

        /// <summary>
        /// Keeps _LastTime, so this partial reset does not lose the last recorded time.
        /// </summary>
        public void Clear()
        {
            _AttributesArray.Clear();
            _MinInterval = TimeSpan.Zero;
        }

        public void TotalClear()
        {
            Clear();
            _LastTime = new DateTime(0);
        }

    }
}
