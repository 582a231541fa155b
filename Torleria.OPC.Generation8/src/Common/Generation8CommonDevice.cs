/*
 * Adds two helpers to the shared device base: one writes a text message to the service logger as
 * an inbound frame, and one sorts element options into item, group or unknown by their Kind
 * string.
 */
using InSAT.MasterOpc.Common;
using InSAT.OPC;

namespace Torleria.OPC.Generation8.Common
{
    internal class Generation8CommonDevice : BasicDevice
    {
        public Generation8CommonDevice(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {

        }

        public virtual void AddLogString(string message)
        {
            // With no services attached, the message is dropped.
            if (_Services != null)
            {
                // A one-byte buffer goes in as the frame data, and the message text carries the
                // content.
                byte[] byff = new byte[1];
                _Services.Logger.AddFrame(byff, FrameKind.IN, message);
            }
        }

        public virtual KindOfItem GetKindOfItem(IElementOptions options)
        {
            // Prefixes are checked before the exact names, so "Group___A" gives GROUP.
            if (options.Kind.StartsWith("DriverItem___"))
            {
                return KindOfItem.ITEM;
            }
            else if (options.Kind.StartsWith("Group___"))
            {
                return KindOfItem.GROUP;
            }
            else
            {
                // These five exact kind names also count as items.
                switch (options.Kind)
                {
                    case "IM_Device":
                    case "Connection":
                    case "ModemConnected":
                    case "Ready4Disconnect":
                    case "CanDisconnect":
                        return KindOfItem.ITEM;
                }
            }

            // Any other kind, such as "Group" without the underscores, gives UNKNOWN.
            return KindOfItem.UNKNOWN;
        }



    }

}
