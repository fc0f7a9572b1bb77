using System;
using System.Runtime.InteropServices;

namespace PellaVik.Notify
{
    /// <summary>
    /// DEV_BROADCAST_HDR, the start of every structure WM_DEVICECHANGE points to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DevBroadcastHdr
    {
        public int Size;
        public DeviceType DeviceType;
        public int Reserved;
    }

    /// <summary>
    /// The device path from a DEV_BROADCAST_DEVICEINTERFACE; null for other device types.
    /// </summary>
    public class UsbDeviceNotifyInfo
    {
        public readonly string Name;

        internal UsbDeviceNotifyInfo(IntPtr ptrHdr)
        {
            // The path follows the 12-byte header and the 16-byte interface class Guid.
            if (DeviceType.DeviceInterface == (DeviceType)Marshal.ReadInt32(ptrHdr, 4))
            {
                Name = Marshal.PtrToStringAuto(IntPtr.Add(ptrHdr, 28));
            }
        }
    }
}
