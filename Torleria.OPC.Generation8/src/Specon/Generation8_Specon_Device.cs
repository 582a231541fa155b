/*
 * Builds a driver device that creates its variable items and groups from element options and
 * tracks connection through a manually reset event, which Clear returns to the unsignalled state.
 * CreateVariableItem picks the element class from the kind read off the options and passes the
 * device's driver and services along. Subscription interval changes are accepted without effect,
 * and the device always reports 1 when asked whether it can disconnect.
 */
using System;
using System.Windows.Forms;
using InSAT.Library.Interop.MasterOPC;
using InSAT.MasterOpc.Common;
using System.Threading;
using Torleria.OPC.Generation8.Common;
using Globals;
using Interop = InSAT.Library.Interop.MasterOPC;
using CGeneration8Common;
using Torleria.OPC.Generation8.Specon;



namespace Torleria.OPC.Generation8.Specon
{
    class Generation8_Specon_Device : Generation8CommonDevice
    {
        public Globals.CModbusManager.TIOParameters _io;
        private DateTime _RegTime = DateTime.Now;

        /// <summary>
        /// Starts unsignalled, and Clear resets it, so any thread waiting on it blocks until some
        /// code sets it again.
        /// </summary>
        public ManualResetEvent _deviceConnected = new ManualResetEvent(false);

        /// <summary>
        /// Both timestamps start at zero ticks, the earliest DateTime value, unlike _RegTime, which
        /// takes the current time.
        /// </summary>
        public DateTime _ConnectedTime = new DateTime(0);

        public DateTime _LastReadArchInfoTime = new DateTime(0);

        public Generation8_Specon_Device(
            IElementOptions options,
            MainDriver driver,
            IItemCallback callback,
            IServices Services,
            MainDriver.ProgTypes DriverType)
        : base(options, driver, callback, Services, DriverType)
        { _StrDeviceTypeName = "СПЕКОН БАЗОВЫЙ"; }
        ~Generation8_Specon_Device() { }


        public override IDriverElement CreateVariableItem(IElementOptions options, IItemCallback callback)
        {
            IDriverElement retVal = null;

            KindOfItem whatsReCreate = GetKindOfItem(options);
            // UNKNOWN and the default branch both throw, each with its own message, so only ITEM
            // and GROUP produce an element.
            switch (whatsReCreate)
            {
                case KindOfItem.UNKNOWN: throw new UserException(String.Format("Несоответствие категорий! Неизвестное kind=={0}", options.Kind), _Services);
                case KindOfItem.ITEM:
                    retVal = new DriverItem_Common(options, _driver, callback, _device, _Services);
                    break;
                case KindOfItem.GROUP:
                    retVal = new Group(options, _driver, callback, _device, _Services);
                    break;
                default: throw new UserException(String.Format("Неизвестное kind=={0}", options.Kind), _Services);
            }

            return retVal;
        }

        public override void ChangeSubscribeInterval(DriverItem item, TimeSpan interval)
        {
        }

        public override void Clear()
        {
            _deviceConnected.Reset();
        }
        public override int CheckReady4Disconnect() { return 1; }

        private static DateTime _CheckTime = DateTime.Now;

        public delegate int PtrSendQueryTo();

    }
}
