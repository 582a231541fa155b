/*
 * Devices are made by AddChild but join a channel only in the 100 ms timer tick, once each has
 * exactly one connection setting. Devices whose settings give the same link key form one channel,
 * and each channel gets its own MultyDevicesReader over a copy of its devices. Any change to a
 * channel's devices stops its reader, and a later tick starts a fresh one. A channel whose start
 * throws stays idle until its devices change. The _devices lock guards the channel, reader and
 * refused lists, the timer object keeps ticks from overlapping, and device ticks run outside the
 * lock on a snapshot.
 */
using System;
using System.Collections;
using System.Threading;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8
{
    /// <summary>
    /// The driver's root element: creates a device for each top-level element by its Kind, groups the
    /// devices by channel and runs a MultyDevicesReader per channel, and ticks every device.
    /// </summary>
    internal class MainDriver : IDriver, IDisposable
    {
        /// <summary>One program type per device class, in the order of KindDevices.</summary>
        public enum ProgTypes
        {
            /// <summary>
            /// A member's position is its index into _ExistentTypes and _DriverUnregged, as the
            /// tests use (int)MainDriver.ProgTypes.IM. There are 16 members, one for each device
            /// case in AddChild.
            /// </summary>
            IM, Vkt8, SK360, SK224, SK601, SK321, SK124, SK244, SK290, SK295, SK296, SK601_RD, SK264, SK411, SK321RTP, SK244BKZ
        }

        /// <summary>
        /// Counted from the enum when the type loads, so both flag arrays have one slot per member
        /// (16 here) and follow any change to the enum.
        /// </summary>
        public static readonly int ProgTypesCount = Enum.GetValues(typeof(ProgTypes)).Length;

        /// <summary>1 for each program type that has a device.</summary>
        public int[] _ExistentTypes = new int[ProgTypesCount];

        /// <summary>
        /// Above 0 for each program type that is not registered: its devices are not polled. No
        /// registration exists here, so every type starts unregistered.
        /// </summary>
        public int[] _DriverUnregged = new int[ProgTypesCount];

        /// <summary>
        /// The timer period in milliseconds, also used as its first delay, so the first tick comes
        /// about 100 ms after construction.
        /// </summary>
        public const int TickPeriod = 100;

        private IServices _Services;
        /// <summary>
        /// Every device added and not yet removed. Its lock also guards _channels, _readers and
        /// _refused, which are only changed while it is held.
        /// </summary>
        private ArrayList _devices = new ArrayList();
        /// <summary>
        /// Groups of devices that share a link key. Index c here and index c in _readers always
        /// name the same channel.
        /// </summary>
        private SameCommDeviceArray _channels = new SameCommDeviceArray();
        /// <summary>
        /// Parallel to _channels: the running MultyDevicesReader of channel c, or null while it has
        /// none (new, changed, refused or failed to start).
        /// </summary>
        private ArrayList _readers = new ArrayList();
        /// <summary>
        /// Channels whose last reader start threw. Ticks skip them until StopReader takes them out
        /// when their devices change.
        /// </summary>
        private ArrayList _refused = new ArrayList();
        /// <summary>
        /// Also the object of the Monitor that keeps ticks from overlapping.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Only grows, so every reader started gets a new name: the first is "Channel 1", and a
        /// channel restarted after a join gets the next number, not its old one.
        /// </summary>
        private int _channelNumber = 0;

        public MainDriver(IServices Services)
        {
            _Services = Services;
            for (int i = 0; i < ProgTypesCount; i++)
            {
                // The caller clears the slot of each type it wants polled; the tests clear the IM
                // slot this way.
                _DriverUnregged[i] = 1;
            }
            // Started last, after the arrays are ready. Its callback runs on a thread-pool thread,
            // so AddChild, RemoveChild and OnTimer can run at the same time and meet at the
            // _devices lock.
            _timer = new Timer(OnTimer, null, TickPeriod, TickPeriod);
        }

        public IDriverElement AddChild(IElementOptions options, IItemCallback callback)
        {
            BasicDevice device;
            // Each Kind maps to one device class and the matching ProgTypes member, and the device
            // is given this driver and the services.
            switch (options.Kind)
            {
                case KindDevices.KindIM_Device:
                    device = new IM.Generation8_IM_Device(options, this, callback, _Services, ProgTypes.IM);
                    break;
                case KindDevices.KindVkt8_Device:
                    device = new Vkt8Device.Generation8_Vkt8_Device(options, this, callback, _Services, ProgTypes.Vkt8);
                    break;
                case KindDevices.KindSK264_Device:
                    device = new Specon.Sk264.Generation8_Sk264_Device(options, this, callback, _Services, ProgTypes.SK264);
                    break;
                case KindDevices.KindSK224_Device:
                    device = new Specon.Sk224.Generation8_Sk224_Device(options, this, callback, _Services, ProgTypes.SK224);
                    break;
                case KindDevices.KindSK295_Device:
                    device = new Specon.Sk295.Generation8_Sk295_Device(options, this, callback, _Services, ProgTypes.SK295);
                    break;
                case KindDevices.KindSK321_Device:
                    device = new Specon.Sk321.Generation8_Sk321_Device(options, this, callback, _Services, ProgTypes.SK321);
                    break;
                case KindDevices.KindSK601_Device:
                    device = new Specon.Sk601.Generation8_Sk601_Device(options, this, callback, _Services, ProgTypes.SK601);
                    break;
                case KindDevices.KindSK360_Device:
                    device = new Specon.Sk360.Generation8_Sk360_Device(options, this, callback, _Services, ProgTypes.SK360);
                    break;
                case KindDevices.KindSK290_Device:
                    device = new Specon.Sk290.Generation8_Sk290_Device(options, this, callback, _Services, ProgTypes.SK290);
                    break;
                case KindDevices.KindSK124_Device:
                    device = new Specon.Sk124.Generation8_Sk124_Device(options, this, callback, _Services, ProgTypes.SK124);
                    break;
                case KindDevices.KindSK244_Device:
                    device = new Specon.Sk244.Generation8_Sk244_Device(options, this, callback, _Services, ProgTypes.SK244);
                    break;
                case KindDevices.KindSK244BKZ_Device:
                    device = new Specon.Sk244BKZ.Generation8_Sk244BKZ_Device(options, this, callback, _Services, ProgTypes.SK244BKZ);
                    break;
                case KindDevices.KindSK296_Device:
                    device = new Specon.Sk296.Generation8_Sk296_Device(options, this, callback, _Services, ProgTypes.SK296);
                    break;
                case KindDevices.KindSK321RTP_Device:
                    device = new Specon.Sk321RTP.Generation8_Sk321RTP_Device(options, this, callback, _Services, ProgTypes.SK321RTP);
                    break;
                case KindDevices.KindSK411_Device:
                    device = new Specon.Sk411.Generation8_Sk411_Device(options, this, callback, _Services, ProgTypes.SK411);
                    break;
                case KindDevices.KindSK601_RD_Device:
                    device = new Specon.Sk601_RD.Generation8_Sk601_RD_Device(options, this, callback, _Services, ProgTypes.SK601_RD);
                    break;
                default:
                    // Any Kind not listed throws before anything is added to _devices, and the
                    // message carries that Kind.
                    throw new UserException(String.Format("Несоответствие категорий! Неизвестное kind=={0}", options.Kind), _Services);
            }
            // The device joins no channel here; a later tick does that.
            lock (_devices)
            {
                _devices.Add(device);
            }
            return device;
        }

        public void RemoveChild(IDriverElement element)
        {
            // An element that is not a BasicDevice gives null, which matches no device and no
            // channel entry, so nothing changes.
            BasicDevice device = element as BasicDevice;
            lock (_devices)
            {
                _devices.Remove(device);
                // The reader works on a copy of the channel, so it is stopped before the device
                // leaves. The next tick restarts the channel without that device, or drops the
                // channel if it is now empty.
                DeviceArray channel = ChannelOf(device);
                if (channel != null)
                {
                    StopReader(channel);
                    channel.Remove(device);
                }
            }
        }

        /// <summary>
        /// Each tick joins the devices whose Connection item has come to their channel, restarts the
        /// reader of every channel whose devices changed, and ticks every device (its items poll
        /// and answer the client's queued requests). A tick that comes while the last one still runs
        /// is skipped.
        /// </summary>
        public void OnTimer(object state)
        {
            // TryEnter does not wait: a tick that finds the previous one still running returns at
            // once, so slow device ticks never pile up threads.
            if (!Monitor.TryEnter(_timer))
            {
                return;
            }
            try
            {
                BasicDevice[] devices;
                lock (_devices)
                {
                    foreach (BasicDevice device in _devices)
                    {
                        // Count == 1 means the connection setting is there. A device with none, or
                        // with more than one, joins no channel and gets no reader.
                        if (device._DevCommSettings.Count == 1 && ChannelOf(device) == null)
                        {
                            JoinChannel(device);
                        }
                    }
                    // The loop runs backwards because StartReader may remove an empty channel at c
                    // together with its _readers slot, which shifts only indices already visited.
                    for (int c = _channels.GetCount() - 1; c >= 0; c--)
                    {
                        // A null slot means the channel is new or has changed. Refused channels
                        // wait for a change instead of failing again on every tick.
                        if (_readers[c] == null && !_refused.Contains(_channels.GetAt(c)))
                        {
                            StartReader(c);
                        }
                    }
                    // A snapshot, so the device ticks below run outside the lock and AddChild or
                    // RemoveChild can proceed meanwhile. A device removed now may still get this
                    // tick.
                    devices = (BasicDevice[])_devices.ToArray(typeof(BasicDevice));
                }
                foreach (BasicDevice device in devices)
                {
                    try
                    {
                        // A device that throws is logged, and the remaining devices still tick.
                        device.OnTimer();
                    }
                    catch (Exception e)
                    {
                        _Services.Logger.AddMessage(e.Message);
                    }
                }
            }
            finally
            {
                // Released in finally, so an exception in the join phase cannot leave every later
                // tick skipped.
                Monitor.Exit(_timer);
            }
        }

        /// <summary>The devices of one channel share its reader, so they share its link.</summary>
        private static string ChannelKey(DeviceCommSettings s)
        {
            if (s._ConnectType == DeviceCommSettings.TConnectTypes.IPNetworkUDP || s._ConnectType == DeviceCommSettings.TConnectTypes.IPNetworkTCP)
            {
                return s._ConnectType + "|" + s._IPAddress + ":" + s._IPPort;
            }
            return s._ConnectType + "|" + s._CommName;
        }

        private DeviceArray ChannelOf(BasicDevice device)
        {
            // A linear search by reference over every channel; it gives null for a device that is
            // in none.
            for (int c = 0; c < _channels.GetCount(); c++)
            {
                DeviceArray channel = _channels.GetAt(c);
                for (int d = 0; d < channel.GetCount(); d++)
                {
                    if (channel.GetAt(d) == device)
                    {
                        return channel;
                    }
                }
            }
            return null;
        }

        private void JoinChannel(BasicDevice device)
        {
            // Only the first connection setting counts; OnTimer calls this only when there is
            // exactly one.
            string key = ChannelKey((DeviceCommSettings)device._DevCommSettings[0]);
            for (int c = 0; c < _channels.GetCount(); c++)
            {
                DeviceArray channel = _channels.GetAt(c);
                // Compared with the channel's first device. An emptied channel waiting for removal
                // is skipped, so it is never brought back.
                if (channel.GetCount() > 0 && ChannelKey((DeviceCommSettings)channel.GetAt(0)._DevCommSettings[0]) == key)
                {
                    // Stopped before the add, so the start loop later in this same tick builds a
                    // reader that includes the new device.
                    StopReader(channel);
                    channel.Add(device);
                    return;
                }
            }
            DeviceArray newChannel = new DeviceArray();
            newChannel.Add(device);
            _channels.Add(newChannel);
            // Keeps _readers the same length as _channels. The null slot makes the start loop
            // later in this tick start the new channel.
            _readers.Add(null);
        }

        /// <summary>
        /// A running reader never sees changes to its devices, so it is stopped before they change
        /// and a new one is started on the next tick.
        /// </summary>
        private void StopReader(DeviceArray channel)
        {
            // Taken out of the refused list first, so a channel whose devices changed is tried
            // again.
            _refused.Remove(channel);
            int c = IndexOf(channel);
            if (_readers[c] != null)
            {
                ((MultyDevicesReader)_readers[c]).StopAll();
                // The slot is cleared rather than removed, which keeps the two lists' indices
                // aligned.
                _readers[c] = null;
            }
        }

        /// <summary>
        /// The loop has no bound of its own, so the channel must be in _channels, as it is for
        /// every caller here.
        /// </summary>
        private int IndexOf(DeviceArray channel)
        {
            int c = 0;
            while (_channels.GetAt(c) != channel)
            {
                c++;
            }
            return c;
        }

        /// <summary>
        /// Starts a reader for a channel that has none, on a copy of its devices, after the checks its
        /// thread rests on; a channel that fails them stays unpolled. An empty channel goes.
        /// </summary>
        private void StartReader(int c)
        {
            DeviceArray channel = _channels.GetAt(c);
            // An emptied channel is removed from both lists at the same index, which keeps them
            // parallel.
            if (channel.GetCount() == 0)
            {
                _channels.Remove(channel);
                _readers.RemoveAt(c);
                return;
            }
            try
            {
                // Throws for a modem channel whose device fails its check; the catch below then
                // refuses the channel.
                CheckChannel(channel);
                // The reader gets its own copy, so a later Add or Remove on the channel never
                // reaches it.
                DeviceArray devices = new DeviceArray();
                for (int d = 0; d < channel.GetCount(); d++)
                {
                    devices.Add(channel.GetAt(d));
                }
                // The prefix ++ makes the first name "Channel 1".
                _readers[c] = new MultyDevicesReader(devices, "Channel " + (++_channelNumber), _Services);
            }
            catch (Exception e)
            {
                // The slot stays null, and the channel is not retried until StopReader takes it
                // out of this list.
                _refused.Add(channel);
                _Services.Logger.AddMessage(e.Message);
            }
        }

        /// <summary>A modem channel's devices check their own settings before it dials.</summary>
        private void CheckChannel(DeviceArray channel)
        {
            // All devices in a channel share its key, which begins with the connect type, so the
            // first device's type is the whole channel's.
            if (((DeviceCommSettings)channel.GetAt(0)._DevCommSettings[0])._ConnectType != DeviceCommSettings.TConnectTypes.Modem)
            {
                return;
            }
            for (int d = 0; d < channel.GetCount(); d++)
            {
                // Any device's check may throw. That ends the loop and, in StartReader, refuses
                // the whole channel.
                channel.GetAt(d).CheckBeforeModemConnect();
            }
        }

        public void Dispose()
        {
            // The timer is disposed first so that no new tick starts. The readers are then stopped
            // under the lock, after any join or start phase already in progress has finished.
            _timer.Dispose();
            lock (_devices)
            {
                foreach (MultyDevicesReader reader in _readers)
                {
                    if (reader != null)
                    {
                        reader.StopAll();
                    }
                }
                _readers.Clear();
                _channels.Clear();
            }
        }
    }
}
