using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PellaVik.Notify
{
    /// <summary>
    /// A hidden window registered for the device interface notifications of all classes. Each
    /// WM_DEVICECHANGE that carries a broadcast header is handed on as OnDeviceNotify, on the
    /// thread that created the notifier.
    /// </summary>
    internal class WindowsDeviceNotifier : NativeWindow, IDisposable
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;
        private IntPtr notifyHandle;

        public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, byte[] notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        // DestroyHandle does the same on Windows, but Mono's X11 driver can only destroy the
        // windows of controls; this is the Windows call, which the stand-in leaves undone.
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hWnd);

        public WindowsDeviceNotifier()
        {
            CreateParams cp = new CreateParams();
            // Mono's X11 windows need a caption, even an empty one.
            cp.Caption = "";
            CreateHandle(cp);
            // DEV_BROADCAST_DEVICEINTERFACE: size, device type, reserved, class Guid and name,
            // all zero but the first two.
            byte[] filter = new byte[32];
            BitConverter.GetBytes(filter.Length).CopyTo(filter, 0);
            BitConverter.GetBytes((int)DeviceType.DeviceInterface).CopyTo(filter, 4);
            notifyHandle = RegisterDeviceNotification(Handle, filter, DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
        }

        protected override void WndProc(ref Message m)
        {
            if ((WM_DEVICECHANGE == m.Msg) && (IntPtr.Zero != m.LParam))
            {
                DevBroadcastHdr hdr = (DevBroadcastHdr)Marshal.PtrToStructure(m.LParam, typeof(DevBroadcastHdr));
                EventHandler<DeviceNotifyEventArgs> handler = OnDeviceNotify;
                if (handler != null)
                {
                    handler(this, new WindowsDeviceNotifyEventArgs(hdr, m.LParam, (EventType)m.WParam.ToInt32()));
                }
            }
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            UnregisterDeviceNotification(notifyHandle);
            DestroyWindow(Handle);
        }
    }
}
