using System;

namespace PellaVik
{
    /// <summary>
    /// One USB HID device the device manager watches, found by vendor and product ID. The same
    /// object stands for the device across plug-ins; it holds open handles while connected.
    /// </summary>
    public class Device
    {
        public enum Type
        {
            HidFeature,
            HidInputOutput,
        }

        public enum ConnectAction
        {
            Connect,
            Disconnect,
        }

        public readonly int VendorId;
        public readonly int ProductId;
        private readonly Guid interfaceGuid;
        private readonly Type deviceType;
        private readonly string manufacturerString;
        private OpenedDevice hidDevice = null;

        public Device(int vendorId, int productId, Guid _interfaceGuid, Type _deviceType, string _manufacturerString)
        {
            VendorId = vendorId;
            ProductId = productId;
            interfaceGuid = _interfaceGuid;
            deviceType = _deviceType;
            manufacturerString = _manufacturerString;
        }

        public bool IsConnected
        {
            get
            {
                return hidDevice != null;
            }
        }

        /// <summary>
        /// HidFeature devices take and give feature reports (the caller's byte 0 is the report
        /// ID); HidInputOutput devices take output reports and give input reports.
        /// </summary>
        public bool WriteBytes(byte[] data)
        {
            OpenedDevice hid = hidDevice;
            if (hid == null)
            {
                return false;
            }
            if (Type.HidFeature == deviceType)
            {
                return hid.setFeature(data);
            }
            return hid.writeReport(data);
        }

        public byte[] ReadBytes()
        {
            OpenedDevice hid = hidDevice;
            if (hid == null)
            {
                return null;
            }
            if (Type.HidFeature == deviceType)
            {
                return hid.getFeature();
            }
            return hid.readReport();
        }

        /// <summary>
        /// Looks for the device again and returns true when it was plugged in or pulled out since
        /// the last check.
        /// </summary>
        internal bool CheckConnection()
        {
            bool wasConnected = IsConnected;
            OpenedDevice hid = new OpenedDevice(VendorId, ProductId);
            bool found = hid.Found;
            if (found && !wasConnected)
            {
                hidDevice = hid;
                return true;
            }
            // A device still plugged in keeps the handles it has.
            hid.Dispose();
            if (!found && wasConnected)
            {
                Close();
                return true;
            }
            return false;
        }

        internal void Close()
        {
            OpenedDevice hid = hidDevice;
            hidDevice = null;
            if (hid != null)
            {
                hid.Dispose();
            }
        }

        /// <summary>
        /// HIDDevice keeps its handles null when no device path matched.
        /// </summary>
        private class OpenedDevice : HIDDevice
        {
            public OpenedDevice(int vendorId, int productId) : base(vendorId, productId)
            {
            }

            public bool Found
            {
                get
                {
                    return readHandle != null;
                }
            }
        }
    }
}
