using System;

namespace PellaVik.Notify
{
    /// <summary>
    /// Base of the arguments a device notifier hands out for one device change.
    /// </summary>
    public abstract class DeviceNotifyEventArgs : EventArgs
    {
        protected EventType mEventType;
        protected DeviceType mDeviceType;
        protected UsbDeviceNotifyInfo mDevice;
        protected object mObject;
    }

    /// <summary>
    /// The WM_DEVICECHANGE event codes (DBT_...) that come with a broadcast header.
    /// </summary>
    public enum EventType
    {
        DeviceArrival = 0x8000,
        DeviceRemoveComplete = 0x8004,
    }

    /// <summary>
    /// The broadcast header's device types (DBT_DEVTYP_...).
    /// </summary>
    public enum DeviceType
    {
        DeviceInterface = 5,
    }
}
