using System;

namespace PellaVik
{
    public class DeviceChangedEventArgs : EventArgs
    {
        public readonly Device Device;
        public readonly Device.ConnectAction Action;

        public DeviceChangedEventArgs(Device device, Device.ConnectAction action)
        {
            Device = device;
            Action = action;
        }
    }
}
