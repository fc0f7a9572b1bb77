using System;
using System.Collections.Generic;
using PellaVik.Notify;

namespace PellaVik
{
    /// <summary>
    /// Watches a fixed list of USB devices and raises DeviceConnectionChanged when one is plugged
    /// in or pulled out. Everything runs on the thread that calls Start, through its message loop.
    /// </summary>
    public class DeviceManager : IDisposable
    {
        private static DeviceManager singleton = null;
        private static readonly Object oSyncLock = new Object();
        private readonly IEnumerable<Device> deviceList;
        private WindowsDeviceNotifier notifier = null;
        private System.Windows.Forms.Timer startTimer = null;

        public event EventHandler<DeviceChangedEventArgs> DeviceConnectionChanged;

        public static DeviceManager DefaultManager
        {
            get
            {
                return singleton;
            }
        }

        /// <summary>
        /// Only the first call creates the manager, until it is disposed.
        /// </summary>
        public static void InitDefaultManager(IEnumerable<Device> _deviceList)
        {
            lock (oSyncLock)
            {
                if (singleton == null)
                {
                    singleton = new DeviceManager(_deviceList);
                }
            }
        }

        public DeviceManager(IEnumerable<Device> _deviceList)
        {
            deviceList = _deviceList;
        }

        /// <summary>
        /// Registers for device notifications. The devices already plugged in are reported as
        /// Connect on the first turn of the message loop, so handlers attached by the callers
        /// further up, right after Start, see them too.
        /// </summary>
        public void Start()
        {
            notifier = new WindowsDeviceNotifier();
            notifier.OnDeviceNotify += OnDeviceNotify;
            startTimer = new System.Windows.Forms.Timer();
            startTimer.Interval = 1;
            startTimer.Tick += OnStartTimerTick;
            startTimer.Start();
        }

        private void OnStartTimerTick(object sender, EventArgs e)
        {
            startTimer.Stop();
            CheckDevices();
        }

        private void OnDeviceNotify(object sender, DeviceNotifyEventArgs e)
        {
            CheckDevices();
        }

        private void CheckDevices()
        {
            foreach (Device device in deviceList)
            {
                if (device.CheckConnection())
                {
                    EventHandler<DeviceChangedEventArgs> handler = DeviceConnectionChanged;
                    if (handler != null)
                    {
                        handler(this, new DeviceChangedEventArgs(device,
                            device.IsConnected ? Device.ConnectAction.Connect : Device.ConnectAction.Disconnect));
                    }
                }
            }
        }

        /// <summary>
        /// Stops watching, closes the devices and clears DefaultManager when this is it.
        /// </summary>
        public void Dispose()
        {
            if (startTimer != null)
            {
                startTimer.Dispose();
            }
            if (notifier != null)
            {
                notifier.Dispose();
            }
            foreach (Device device in deviceList)
            {
                device.Close();
            }
            lock (oSyncLock)
            {
                if (singleton == this)
                {
                    singleton = null;
                }
            }
        }
    }
}
