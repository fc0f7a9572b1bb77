/*
 * Wraps one PellaVik.Device with the timing and reply checks each MCU type needs, and reports
 * failures through the ErrorEventMessage event instead of exceptions. The constructor stores the
 * IDs used for matching and picks the write-to-read delay: 100 ms for CNX and 10 ms for every
 * other type. connectedDevice stays null until TestDeviceManager assigns it on connect, and every
 * I/O method returns false at once while it is null. Each I/O method writes, sleeps the delay, and
 * then, depending on Processor, reads and checks the reply. Errors go through ReportDeviceError,
 * which adds the device type before raising the event.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RenneVel
{
    /*
     * Interface used for device input/output and communication.
     */
    public class TestDevice
    {
        /// <summary>
        /// Set on connect and cleared on disconnect by TestDeviceManager; while it is null no I/O
        /// is attempted.
        /// </summary>
        public PellaVik.Device connectedDevice;
        public int VendorId;
        public int ProductId;
        public McuType Processor;
        public ProductType Configuration;
        public delegate void DeviceErrorEventHandler(TestDevice testDevice, string message);
        public byte buttonTestDetectMask;
        public bool hasBluetooth;
        /// <summary>
        /// Pause after each write; the constructor always overwrites this, so the initializer value
        /// holds only until then.
        /// </summary>
        private int writeThenReadDelayMs = 100;

        public enum McuType : int
        {
            CM6571 = 0,
            PIC32WinUsb = 1,
            PIC32Hid = 2,
            CNX = 3,
            AvrRx = 4,
            AvrTx = 5,
            LAM2 = 6,
        }
        public enum ProductType : int
        {
            Headset = 0,
            Transmitter = 1,
        }

        public enum Mode : int
        {
            BLE = 0,
            BT = 1,
        }

        public enum TestDeviceAccess : int
        {
            Write = 0,
            Read = 1,
        }

        /// <summary>
        /// Raised only through ReportDeviceError; TestDeviceManager subscribes to it for CM6571,
        /// LAM2, AvrRx and AvrTx devices.
        /// </summary>
        public event DeviceErrorEventHandler ErrorEventMessage;

        public TestDevice(int _vendorId, int _productId, TestDevice.McuType _mcuType,
            TestDevice.ProductType _product, byte _buttonTestDetectMask)
        {
            VendorId = _vendorId;
            ProductId = _productId;
            Processor = _mcuType;
            Configuration = _product;
            buttonTestDetectMask = _buttonTestDetectMask;
            // CNX gets the longer delay, and the CNX retry loop in WriteReadVerify waits twice
            // this value between reads.
            if (McuType.CNX == Processor)
            {
                writeThenReadDelayMs = 100;
            }
            else
            {
                writeThenReadDelayMs = 10;
            }
            ErrorEventMessage = null;
        }

        /// <summary>
        /// False when no device has been assigned; otherwise the wrapped device's own connection
        /// state.
        /// </summary>
        public bool IsConnected()
        {
            if (this.connectedDevice == null)
            {
                return false;
            }
            return connectedDevice.IsConnected;
        }

        /// <summary>
        /// Sends the command, then reads and checks the reply according to Processor. access
        /// matters only for AVR types, which read only on Read access. CM6571 and LAM2 match no
        /// branch, so they return true after the write and delay and leave response as passed in.
        /// </summary>
        public bool WriteReadVerify(byte[] command, ref byte[] response,
            TestDeviceAccess access)
        {
            if (connectedDevice == null)
            {
                return false;
            }
            if (!connectedDevice.WriteBytes(command))
            {
                ReportDeviceError("Device Write Fail");
                return false;
            }
            System.Threading.Thread.Sleep(writeThenReadDelayMs);
            if (McuType.CNX == Processor)
            {
                response = connectedDevice.ReadBytes();
                if (response == null)
                {
                    ReportDeviceError("Read device error");
                    return false;
                }
                // Provisioning response does not have the response marker in bytes 24 and 25
                if ((response[24] != 0x43) || (response[25] != 0x21))
                {
                    // Retry
                    int retry = 9;
                    bool response_check_pass = false;
                    // retry-- tests before decrementing, so the body runs 9 times with retry 8
                    // down to 0; at the CNX delay that is up to 9 × 200 = 1800 ms of extra
                    // waiting.
                    while (0 < retry--)
                    {
                        // Each retry waits double the delay, 200 ms for CNX.
                        System.Threading.Thread.Sleep(2 * writeThenReadDelayMs);
                        response = connectedDevice.ReadBytes();
                        if (response == null)
                        {
                            ReportDeviceError("Read device error on retry " + retry.ToString());
                            return false;
                        }
                        // Passing needs both bytes to match; the first read was already checked
                        // with the reverse test.
                        if ((response[24] == 0x43) && (response[25] == 0x21))
                        {
                            response_check_pass = true;
                            break;
                        }
                    }
                    if (!response_check_pass)
                    {
                        ReportDeviceError("Read device response marker error");
                        return false;
                    }
                }                                                
            }
            else if ((McuType.AvrRx == Processor) || (McuType.AvrTx == Processor))
            {
                // AVR devices are read only when the caller expects a reply; with Write access,
                // response is left as passed in.
                if (TestDeviceAccess.Read == access)
                {
                    response = connectedDevice.ReadBytes();
                    if (response == null)
                    {
                        ReportDeviceError("Read device error");
                        return false;
                    }
                }
            }
            else if ((McuType.PIC32WinUsb == Processor) || (McuType.PIC32Hid == Processor))
            {
                response = connectedDevice.ReadBytes();
                if (response == null)
                {
                    ReportDeviceError("Read device error");
                    return false;
                }
                // A first byte of 0xFF is reported as the command not being handled.
                if (response[0] == 0xFF)
                {
                    ReportDeviceError("Read error command not handled");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Write, delay and read with no marker or type checks; succeeds for any Processor whenever
        /// a non-null reply arrives.
        /// </summary>
        public bool WriteRead(byte[] command, ref byte[] response)
        {
            if (connectedDevice == null)
            {
                return false;
            }

            if (!connectedDevice.WriteBytes(command))
            {
                ReportDeviceError("Device Write Fail");
                return false;
            }

            System.Threading.Thread.Sleep(writeThenReadDelayMs);
            response = connectedDevice.ReadBytes();
            if (response == null)
            {
                ReportDeviceError("Read device error");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Write only, followed by the same delay before returning.
        /// </summary>
        public bool Write(byte[] command)
        {
            if (connectedDevice == null)
            {
                return false;
            }
            if (!connectedDevice.WriteBytes(command))
            {
                ReportDeviceError("Device Write Fail");
                return false;
            }
            System.Threading.Thread.Sleep(writeThenReadDelayMs);
            return true;
        }

        /// <summary>
        /// Runs the commands in list order and stops at the first failure, leaving later commands
        /// unsent; an empty list returns true. Unlike WriteReadVerify, CNX gets no retry and AVR
        /// replies are never read. Each command also waits the delay again after its read, so it
        /// takes at least twice the delay.
        /// </summary>
        public bool WriteReadVerifyCommandList(List<byte[]> commandList)
        {
            byte[] response = null;

            if (connectedDevice == null)
            {
                return false;
            }

            foreach (byte[] command in commandList)
            {
                if (!connectedDevice.WriteBytes(command))
                {
                    ReportDeviceError("Device Write Fail");
                    return false;
                }
                System.Threading.Thread.Sleep(writeThenReadDelayMs);

                if (McuType.CNX == Processor)
                {
                    response = connectedDevice.ReadBytes();
                    if (response == null)
                    {
                        ReportDeviceError("Read device error");
                        return false;
                    }
                    // Provisioning response does not have the response marker in bytes 24 and 25
                    if ((response[24] != 0x43) || (response[25] != 0x21))
                    {
                        ReportDeviceError("Read device response marker error");
                        return false;
                    }
                }
                else if ((McuType.AvrRx == Processor) || (McuType.AvrTx == Processor))
                {
                }
                else if ((McuType.PIC32WinUsb == Processor) || (McuType.PIC32Hid == Processor))
                {
                    response = connectedDevice.ReadBytes();
                    if (response == null)
                    {
                        ReportDeviceError("Read device error");
                        return false;
                    }
                    if (response[0] == 0xFF)
                    {
                        ReportDeviceError("Read error command not handled");
                        return false;
                    }
                }

                System.Threading.Thread.Sleep(writeThenReadDelayMs);
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string for null input. Only AVR and PIC32 types get a suffix; CNX,
        /// CM6571 and LAM2 messages are returned as they are.
        /// </summary>
        public string AppendDeviceTypeToMessage(string message)
        {
            // Add the device type to error messages.
            string appendedMessage = "";
            if (message != null)
            {
                appendedMessage = message;
                if (McuType.AvrTx == Processor)
                {
                    appendedMessage = message + " AvrTx";
                }
                else if (McuType.AvrRx == Processor)
                {
                    appendedMessage = message + " AvrRx";
                }
                else if ((McuType.PIC32WinUsb == Processor) || (McuType.PIC32Hid == Processor))
                {
                    appendedMessage = message + " PIC32";
                }               
            }
            return appendedMessage;
        }
        
        /// <summary>
        /// Copies the event to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void ReportDeviceError(string errorMessage)
        {
            DeviceErrorEventHandler handler = ErrorEventMessage;
            if (handler != null)
            {
                handler(this, AppendDeviceTypeToMessage(errorMessage));
            }
        }
    }
}
