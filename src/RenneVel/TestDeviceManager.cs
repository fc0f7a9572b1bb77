/*
 * Turns the configured TestDevice list into PellaVik device descriptors, starts
 * PellaVik.DeviceManager, and keeps each TestDevice's connectedDevice in step with connect and
 * disconnect notices. One process-wide instance is created through InitDefaultManager and torn
 * down through DisposeDefaultManager, both under the same lock. Connection changes and TestDevice
 * errors are relayed on TestDeviceManagerEventMessage as DeviceConnect, DeviceDisconnect or Error.
 * Only CM6571, LAM2, AvrRx and AvrTx entries get a descriptor and an error subscription.
 */
using System;
using System.Collections.Generic;
using PellaVik;

namespace RenneVel
{
    /*
     * Super class of device management.
     */
    class TestDeviceManager : MessageHelper
    {
        /// <summary>
        /// Set only by InitDefaultManager; DefaultManager returns null before that call and after
        /// DisposeDefaultManager.
        /// </summary>
        private static TestDeviceManager singleton = null;
        private static readonly Object oSyncLock = new Object();
        private static readonly Guid WINUSB_INTERFACE_ID =
            Guid.Parse("58d07210-27c1-11dd-bd0b-0800200c9a66");
        private static readonly Guid DEFAULT_INTERFACE_ID = Guid.Empty;
        /// <summary>
        /// Enumerated by the constructor, by Dispose and on every connection event, so it must be a
        /// collection that can be enumerated more than once.
        /// </summary>
        private IEnumerable<TestDevice> setupDeviceList;

        public event MessageHelperEventHandler TestDeviceManagerEventMessage;

        public static TestDeviceManager DefaultManager
        {
            get
            {
                return singleton;
            }
        }

        /// <summary>
        /// Only the first call builds the manager; later calls keep the existing one and their list
        /// is ignored.
        /// </summary>
        public static void InitDefaultManager(IEnumerable<TestDevice> _setupDeviceList)
        {
            lock (oSyncLock)
            {
                if (singleton == null)
                {
                    singleton = new TestDeviceManager(_setupDeviceList);
                }
            }
        }

        /// <summary>
        /// Must follow InitDefaultManager, since singleton is used without a null check; clearing
        /// it afterwards lets a later InitDefaultManager build a fresh instance.
        /// </summary>
        public static void DisposeDefaultManager()
        {
            lock (oSyncLock)
            {
                singleton.Dispose();
                singleton = null;
            }
        }

        public TestDeviceManager(IEnumerable<TestDevice> _setupDeviceList)
        {
            setupDeviceList = _setupDeviceList;

            LinkedList<Device> usbDeviceList = new LinkedList<Device>();

            foreach (TestDevice setupDevice in setupDeviceList)
            {
                Device.Type targetDeviceType;
                Guid targetInterfaceGuid;
                // Stays empty for every type except CM6571, the only one given a manufacturer
                // string.
                string manufacturerString = "";

                // CM6571, AvrRx and AvrTx use HidFeature access and LAM2 uses HidInputOutput; all
                // four use the default interface ID.
                if (TestDevice.McuType.CM6571 == setupDevice.Processor)
                {
                    targetDeviceType = PellaVik.Device.Type.HidFeature;
                    manufacturerString = "GEN2E";
                    targetInterfaceGuid = DEFAULT_INTERFACE_ID;
                    setupDevice.ErrorEventMessage += DeviceErrorEventMessage;
                }
                else if (TestDevice.McuType.LAM2 == setupDevice.Processor)
                {
                    targetDeviceType = PellaVik.Device.Type.HidInputOutput;
                    targetInterfaceGuid = DEFAULT_INTERFACE_ID;
                    setupDevice.ErrorEventMessage += DeviceErrorEventMessage;
                }                
                else if (TestDevice.McuType.AvrRx == setupDevice.Processor)
                {
                    targetDeviceType = PellaVik.Device.Type.HidFeature;
                    targetInterfaceGuid = DEFAULT_INTERFACE_ID;
                    setupDevice.ErrorEventMessage += DeviceErrorEventMessage;
                }
                else if (TestDevice.McuType.AvrTx == setupDevice.Processor)
                {
                    targetDeviceType = PellaVik.Device.Type.HidFeature;
                    targetInterfaceGuid = DEFAULT_INTERFACE_ID;
                    setupDevice.ErrorEventMessage += DeviceErrorEventMessage;
                }
                else
                {
                    // PIC32 and CNX entries get no descriptor and no error subscription.
                    continue;
                }
                
                Device setupUSBDevice = new Device(setupDevice.VendorId, setupDevice.ProductId, targetInterfaceGuid,
                    targetDeviceType, manufacturerString);
                usbDeviceList.AddLast(setupUSBDevice);
            }

            // The change handler is attached before Start is called, after the descriptor list is
            // complete.
            PellaVik.DeviceManager.InitDefaultManager(usbDeviceList);
            PellaVik.DeviceManager.DefaultManager.DeviceConnectionChanged += DeviceConnectionChangeEventHandler;
            PellaVik.DeviceManager.DefaultManager.Start();
        }

        public void Dispose()
        {
            foreach (TestDevice setupDevice in setupDeviceList)
            {
                setupDevice.ErrorEventMessage -= DeviceErrorEventMessage;
            }
            PellaVik.DeviceManager.DefaultManager.Dispose();
        }
        
        /// <summary>
        /// Finds the first setup entry with matching VendorId and ProductId. A Connect action
        /// attaches the PellaVik device and any other action detaches it, and one message is raised
        /// either way. Events with no device or no matching entry are ignored.
        /// </summary>
        private void DeviceConnectionChangeEventHandler(object sender, DeviceChangedEventArgs args)
        {
            Device thisConnectedDevice = args.Device;
            TestDevice testDevice = null;
            string messageLog = null;
            if (thisConnectedDevice == null)
            {
                return;
            }

            foreach (TestDevice setupDevice in setupDeviceList)
            {
                if (setupDevice.ProductId == thisConnectedDevice.ProductId &&
                    setupDevice.VendorId == thisConnectedDevice.VendorId)
                {
                    testDevice = setupDevice;

                    if (args.Action == Device.ConnectAction.Connect)
                    {
                        // Product ID comes before vendor ID, each as four hex digits: ProductId
                        // 0x1234 and VendorId 0xABCD give "0x1234ABCD Connected".
                        messageLog = "0x" + testDevice.ProductId.ToString("X4") + testDevice.VendorId.ToString("X4") + " Connected";
                        testDevice.connectedDevice = thisConnectedDevice;
                        TestDeviceManagerEventMessage?.Invoke(this, testDevice, Type.DeviceConnect, null, messageLog);
                        break;
                    }
                    else
                    {
                        messageLog = "0x" + testDevice.ProductId.ToString("X4") + testDevice.VendorId.ToString("X4") + " Disconnected";
                        testDevice.connectedDevice = null;
                        TestDeviceManagerEventMessage?.Invoke(this, testDevice, Type.DeviceDisconnect, null, messageLog);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Relays a TestDevice error unchanged; TestDevice has already added the device type to the
        /// message.
        /// </summary>
        private void DeviceErrorEventMessage(TestDevice testDevice, string message)
        {
            TestDeviceManagerEventMessage?.Invoke(this, testDevice, Type.Error, null, message);
        }        
    }
}
