/*
 * Drives TestManager and TestDevice against a HID unit whose presence, IDs and version are set
 * through environment variables by Unit. Station builds a TestManager, subscribes to
 * TestMessanger, and pumps the Windows Forms message loop until a first message arrives or about
 * two seconds pass. It then runs the test's steps and, in a finally block, disposes the default
 * device manager and removes the unit. DeviceChange raises plug and unplug notifications by
 * calling WndProc on the device manager's private notifier window through reflection. The last
 * test talks to the unit directly through PellaVik.Device and HIDDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PellaVik;
using RenneVel;
using Xunit;
using Kind = RenneVel.MessageHelper.Type;

// USB test devices through TestManager over the PellaVik layer and the winhid stand-in
// (one HID unit with the IDs in STUB_HID_VID / STUB_HID_PID; it echoes the last report written).
public class TestManagerTests
{
    /// <summary>
    /// Unit publishes these as hex strings: 0x1234 as "1234" and 0xAB as "AB".
    /// </summary>
    const int Vid = 0x1234, Pid = 0xAB;

    static void Unit(bool present, string version = null)
    {
        Environment.SetEnvironmentVariable("STUB_HID_VID", present ? Vid.ToString("X") : null);
        Environment.SetEnvironmentVariable("STUB_HID_PID", present ? Pid.ToString("X") : null);
        // Passing no version clears any version left by an earlier call.
        Environment.SetEnvironmentVariable("STUB_HID_VERSION", version);
    }

    static TestDevice Avr(int pid)
    {
        return new TestDevice(Vid, pid, TestDevice.McuType.AvrRx, TestDevice.ProductType.Headset, 0);
    }

    // What Windows sends the notifier's window when a USB device comes or goes (Mono sends none).
    static void DeviceChange(int dbtEvent)
    {
        var window = (NativeWindow)typeof(DeviceManager).GetField("notifier", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(DeviceManager.DefaultManager);
        // A zeroed 32-byte buffer; its first int is set to 32, the buffer's length.
        IntPtr hdr = Marshal.AllocHGlobal(32);
        Marshal.Copy(new byte[32], 0, hdr, 32);
        Marshal.WriteInt32(hdr, 0, 32);
        Marshal.WriteInt32(hdr, 4, 5);  // DBT_DEVTYP_DEVICEINTERFACE
        typeof(NativeWindow).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(window, new object[] { Message.Create(window.Handle, 0x219, (IntPtr)dbtEvent, hdr) });
        Marshal.FreeHGlobal(hdr);
    }

    // A station program: builds the manager, subscribes, and lets its message loop run.
    static void Station(TestDevice[] devices, Action<TestManager, List<Tuple<TestDevice, Kind, object>>> steps)
    {
        var got = new List<Tuple<TestDevice, Kind, object>>();
        var tm = new TestManager(devices);
        try
        {
            tm.TestMessanger += (s, d, t, o, l) => got.Add(Tuple.Create(d, t, o));
            // Up to 100 rounds of 20 ms, about two seconds; DoEvents lets queued window messages
            // be handled on this thread.
            for (int i = 0; i < 100 && got.Count == 0; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // One more pump runs even when the loop ended early on the first message.
            Application.DoEvents();
            steps(tm, got);
        }
        finally
        {
            // Disposing the default manager lets the next test build a new one. Unit(false) clears
            // the variables even when the steps threw.
            TestDeviceManager.DisposeDefaultManager();
            Unit(false);
        }
    }

    [Fact]
    public void ConnectVersionAudioModeDisconnect()
    {
        TestDevice present = Avr(Pid), absent = Avr(Pid + 1);
        Unit(true, "2.5.7.11");
        Station(new[] { present, absent }, (tm, got) =>
        {
            // Only the present device connects, since the absent one has a PID the unit does not
            // report.
            Assert.Equal(new[] { Tuple.Create(present, Kind.DeviceConnect, (object)null) }, got);
            Assert.True(present.IsConnected());
            Assert.False(absent.IsConnected());

            tm.StartVersionProcess(present);
            var v = (MessageHelper.VersionMessage)got.Last().Item3;
            Assert.Equal(Kind.Version, got.Last().Item2);
            Assert.Equal(new[] { 2, 5, 7, 11 }, new[] { v.major, v.minor, v.release, v.build });
            // A null device yields no message, so the count stays at two.
            tm.StartVersionProcess(null);
            Assert.Equal(2, got.Count);

            tm.SetAudioTestMode(present);
            Assert.Equal(Kind.AudioTestModeComplete, got.Last().Item2);
            // The unit echoes the last report, so this reads back what SetAudioTestMode wrote.
            Assert.Equal(0xA1, present.connectedDevice.ReadBytes()[0]);

            Unit(false);
            DeviceChange(0x8004);   // DBT_DEVICEREMOVECOMPLETE
            Assert.Equal(Tuple.Create(present, Kind.DeviceDisconnect, (object)null), got.Last());
            Assert.Null(present.connectedDevice);
            Unit(true);
            DeviceChange(0x8000);   // DBT_DEVICEARRIVAL
            Assert.Equal(Tuple.Create(present, Kind.DeviceConnect, (object)null), got.Last());
            // Five messages in all: connect, version, audio mode complete, disconnect and connect.
            Assert.Equal(5, got.Count);
        });
    }

    [Fact]
    public void FailedRepliesReportError()
    {
        TestDevice present = Avr(Pid), absent = Avr(Pid + 1);
        Unit(true);
        Station(new[] { present, absent }, (tm, got) =>
        {
            // The first connect message is cleared so only the error messages remain.
            got.Clear();
            tm.StartVersionProcess(absent);
            tm.SetAudioTestMode(absent);
            Unit(false);    // pulled out: its I/O fails
            tm.StartVersionProcess(present);
            // Each failed call gives one Error message for its own device, in call order.
            Assert.Equal(new[] { absent, absent, present, present }, got.Select(m => m.Item1));
            Assert.All(got, m => Assert.Equal(Kind.Error, m.Item2));
        });
    }

    [Fact]
    public void ConnectWithNoSubscriberIsKeptQuietly()
    {
        TestDevice present = Avr(Pid);
        Unit(true);
        // No handler is attached, and the device must still connect without an exception.
        new TestManager(new[] { present });
        try
        {
            for (int i = 0; i < 100 && !present.IsConnected(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(present.IsConnected());
        }
        finally
        {
            TestDeviceManager.DisposeDefaultManager();
            Unit(false);
        }
    }

    // TestDevice's reply checks, on a unit that echoes the command as its reply.
    [Fact]
    public void WriteReadVerifyChecks()
    {
        Unit(true);
        var usb = new PellaVik.Device(Vid, Pid, Guid.Empty, PellaVik.Device.Type.HidFeature, "");
        try
        {
            Assert.True(usb.CheckConnection());
            var errors = new List<string>();
            Func<TestDevice.McuType, TestDevice> dev = p =>
            {
                var d = new TestDevice(Vid, Pid, p, TestDevice.ProductType.Headset, 0) { connectedDevice = usb };
                d.ErrorEventMessage += (t, m) => errors.Add(m);
                return d;
            };
            byte[] cmd = new byte[64], reply = null;
            TestDevice cnx = dev(TestDevice.McuType.CNX), pic = dev(TestDevice.McuType.PIC32Hid), avr = dev(TestDevice.McuType.AvrTx);

            // An all-zero command fails the CNX check. Setting bytes 24 and 25, which the unit
            // echoes back, makes it pass.
            Assert.False(cnx.WriteReadVerify(cmd, ref reply, TestDevice.TestDeviceAccess.Read));
            cmd[24] = 0x43; cmd[25] = 0x21;
            Assert.True(cnx.WriteReadVerify(cmd, ref reply, TestDevice.TestDeviceAccess.Read));

            cmd[0] = 0xFF;
            // The PIC32 check rejects this reply, while the version query passes.
            Assert.False(pic.WriteReadVerify(cmd, ref reply, TestDevice.TestDeviceAccess.Read));
            Assert.True(pic.WriteReadVerify(CommandHelper.picQueryVersion(), ref reply, TestDevice.TestDeviceAccess.Read));
            Assert.Equal(0x0B, reply[0]);

            reply = null;
            // Write access sends without reading, so reply stays null. Read access fills it with
            // the echoed command, whose first byte is 0xFF.
            Assert.True(avr.WriteReadVerify(cmd, ref reply, TestDevice.TestDeviceAccess.Write));
            Assert.Null(reply);
            Assert.True(avr.WriteReadVerify(cmd, ref reply, TestDevice.TestDeviceAccess.Read));
            Assert.Equal(0xFF, reply[0]);

            // Each of the two failed checks raised one ErrorEventMessage, in call order.
            Assert.Equal(new[] { "Read device response marker error", "Read error command not handled PIC32" }, errors);

            // The whole 65-byte input report comes back, report ID first.
            var hid = new HIDDevice(Vid, Pid);
            byte[] report = new byte[65];
            // Byte 0 is the report ID and byte 64 the last byte, so both ends of the report are
            // checked.
            report[0] = 1;
            report[64] = 0x5A;
            Assert.True(hid.setOutput(report));
            Assert.Equal(report, hid.getInput());
            // A second Dispose frees nothing again.
            hid.Dispose();
            hid.Dispose();
        }
        finally
        {
            usb.Close();
            Unit(false);
        }
    }
}
