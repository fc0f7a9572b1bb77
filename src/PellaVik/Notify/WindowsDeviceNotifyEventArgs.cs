using System;
using System.Windows.Forms;
using System.Security.Permissions;

namespace PellaVik.Notify
{
    /// <summary>
    /// Arguments for the DeviceNotifyDelegate. Windows message is the message and DeviceType
    /// contains extracted device type information.
    /// </summary>
    public class WindowsDeviceNotifyEventArgs : DeviceNotifyEventArgs
    {
        private readonly DevBroadcastHdr mBaseHdr; // BroadcastDeviceType

        /// <summary>
        /// ptrHdr must point to a valid broadcast header while this runs. mDevice and mObject refer
        /// to the same info object.
        /// </summary>
        internal WindowsDeviceNotifyEventArgs(DevBroadcastHdr hdr, IntPtr ptrHdr, EventType eventType)
        {
            mBaseHdr = hdr;
            mEventType = eventType;
            mDeviceType = mBaseHdr.DeviceType;
            mDevice = new UsbDeviceNotifyInfo(ptrHdr);
            mObject = mDevice;
        }

    }

}
