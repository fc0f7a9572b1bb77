using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using System.Management;


namespace PellaVik
{
    // Class that encapsulates requirement of all USB peripherals
	public class HIDDevice:IDisposable
	{    
        // HID Error codes
        public const int ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// A null-buffer SetupDiGetDeviceInterfaceDetail call is expected to fail with this code
        /// after it has reported the required size.
        /// </summary>
        public const int ERROR_INSUFFICIENT_BUFFER = 122;

        /* Protected attributes for internal representation of HID Device connection */
        protected SafeFileHandle readHandle = null;
        protected SafeFileHandle writeHandle = null;

        #region Internal Vars
        /* 
         * HID API requires the use of the Guid struct GUID from the MIDL_INTERFACE 
         * Set windows classguid for HID devices 
         */
        private static Guid _HidGuid;

        /* Internal properties */
        private byte[] hidWriteData;
        private byte[] hidReadData;
        private byte[] readBuf;
        private IntPtr eventObject;
        private System.Threading.NativeOverlapped hidOverlapped;
        private IntPtr nonManagedBuffer;
        private IntPtr nonManagedOverlapped;
        #endregion
        
        /* Constructor: Attempt to identify the device from provided VendorId and ProductId */
        public HIDDevice(int vendorId, int productId)
		{
            // Construct the HID Device long-notation path
            string qualifier = "VID_" + vendorId.ToString("X4") + "&PID_" + productId.ToString("X4");
            // The qualifier is upper-case and zero-padded, e.g. vendor 0x1234, product 0xAB gives
            // "VID_1234&PID_00AB", so it matches the upper-cased device path.
            string longPath = "";
            if (FindDeviceLongName(qualifier, ref longPath))
            {
                // Open read handle to device path for input reports
                readHandle = HIDNative.CreateFile(longPath, NativeConstants.GENERIC_READ, 3, IntPtr.Zero, NativeConstants.OPEN_EXISTING, (Int32)NativeConstants.FILE_FLAG_OVERLAPPED, 0);
                // Share mode 3 lets other handles read and write the device too. This handle is
                // not overlapped, so writes block.
                writeHandle = HIDNative.CreateFile(longPath, NativeConstants.GENERIC_WRITE, 3, IntPtr.Zero, NativeConstants.OPEN_EXISTING, 0, 0);

                // Set up buffer, remember HID has 64 byte payload and 1 byte MSG the following buffers take this into account
                hidWriteData = new byte[0x40 + 1];
                // Holds the 65-byte transfer. Byte 0 is the report ID and bytes 1 to 64 are the
                // payload.
                hidReadData = new byte[0x40 + 1]; // Add one byte to account for the MSG byte prepended (it's not part of the report)    
                // This one array is returned by readReport, getFeature and getInput, so each call
                // overwrites what the last one returned.
                readBuf = new byte[0x40];

                // Set up structures for reading non-managed
                eventObject = HIDNative.CreateEvent(IntPtr.Zero, false, false, "");

                // The overlapped structure and read buffer live in unmanaged memory so they stay
                // at a fixed address while a read is pending.
                hidOverlapped = new NativeOverlapped();
                hidOverlapped.OffsetLow = 0;
                hidOverlapped.OffsetHigh = 0;
                hidOverlapped.EventHandle = eventObject;

                nonManagedBuffer = Marshal.AllocHGlobal(hidReadData.Length);
                nonManagedOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(hidOverlapped));
                // The structure is copied here once, so later changes to hidOverlapped do not
                // reach the copy that ReadFile uses.
                Marshal.StructureToPtr(hidOverlapped, nonManagedOverlapped, false);
            }
            else
            {
                // Set read and write to null if we didn't find the device
                readHandle = null;
                writeHandle = null;
            }
        }


        protected void fillWriteBufferNormal(byte[] writeBuf)
        {
            int index = 0;

            // Report ID 0 goes first. Only the 64 bytes after it are payload.
            this.hidWriteData[0] = 0x00;

            // Exactly 64 bytes are copied and any bytes past that in writeBuf are ignored.
            for (index = 0; index < 0x40; index++)
            {
                this.hidWriteData[index + 1] = writeBuf[index];
            }
        }


        protected void fillWriteBufferPadded(byte[] writeBuf)
        {
            int index = 0;
            
            this.hidWriteData[0] = 0x00;

            for (index = 0; index < writeBuf.Length; index++)
            {
                this.hidWriteData[index + 1] = writeBuf[index];
            }
            // Zero the tail so bytes from an earlier, longer write are not sent again. A 10-byte
            // buffer fills payload bytes 1 to 10 and bytes 11 to 64 become 0.
            for (; index < 0x40; index++)
            {
                this.hidWriteData[index + 1] = 0;
            }
        }


		public bool writeReport(byte[] writeBuf)
		{
            if (writeHandle == null)
            {
                return false;
            }

            int bytesWritten = 0;

            // An empty array sends 64 zero bytes. A null array throws here.
            if (writeBuf.Length < 64)
            {
                fillWriteBufferPadded(writeBuf);
            }
            else
            {
                fillWriteBufferNormal(writeBuf);
            }

            Boolean success = HIDNative.WriteFile(writeHandle, hidWriteData, this.hidWriteData.Length, ref bytesWritten, IntPtr.Zero);
            // Success means all 65 bytes, report ID included, were written.
            return (success) && (hidWriteData.Length == bytesWritten);
		}


		public byte[] readReport()
		{
            if (readHandle == null)
            {
                return null;
            }

            int bytesRead = 0;

            Boolean success = HIDNative.ReadFile(readHandle, nonManagedBuffer, hidReadData.Length, ref bytesRead, nonManagedOverlapped);

            // A false return is treated as a pending read and waited on for up to 3000 ms.
            if (!success)
            {
                Int32 evt = HIDNative.WaitForSingleObject(eventObject, 3000);
                switch (evt)
                {
                    // Read from device failed on a timeout
                    case NativeConstants.WAIT_TIMEOUT:
                        success = false;
                        // Cancels the outstanding read on this handle after the timeout.
                        HIDNative.CancelIo(readHandle);
                        break;

                    // Read from device was a success
                    case NativeConstants.WAIT_OBJECT_0:
                        success = true;
                        // The event is already signalled, so there is no need to wait again.
                        HIDNative.GetOverlappedResult(readHandle, nonManagedOverlapped, ref bytesRead, false);
                        break;

                    // Read from device wait-failed
                    default:
                        success = false;
                        break;
                }
            }

            // A short read gives null. Only a full 65-byte report is accepted.
            if (success && (hidReadData.Length == bytesRead))
            {
                // Skips the report ID byte and returns the 64 payload bytes.
                Marshal.Copy(IntPtr.Add(nonManagedBuffer, 1), readBuf, 0, 64);
                return readBuf;
            }
            else
            {
                return null;
            }
		}


        public bool setFeature(byte[] writeBuf){
            if (writeHandle == null)
            {
                return false;
            }
            // writeBuf is passed unchanged, so the caller puts the report ID in byte 0.
            return HIDNative.HidD_SetFeature(writeHandle, writeBuf, writeBuf.Length);
		}


		public byte[] getFeature(){
            if (readHandle == null)
            {
                return null;
            }

            // Byte 0 selects the report ID that is asked for. The full 64-byte buffer is passed as
            // the report length.
            readBuf[0] = 0xFF;
            bool success = HIDNative.HidD_GetFeature(readHandle, readBuf, readBuf.Length);
            if (success)
            {
                return readBuf;
            }
            else
            {
                return null;
            }
		}


		public bool setOutput(byte[] writeBuf){
            if (writeHandle == null)
            {
                return false;
            }
			return HIDNative.HidD_SetOutputReport(writeHandle, writeBuf, writeBuf.Length);
		}

		public byte[] getInput(){
            if (readHandle == null)
            {
                return null;
            }

            // Asks for input report ID 1. The 65-byte buffer holds the report ID and the 64-byte
            // report.
            hidReadData[0] = 0x1;
            hidReadData[1] = 0x0;
            bool success = HIDNative.HidD_GetInputReport(readHandle, hidReadData, hidReadData.Length);
            if (success)
            {
                return hidReadData;
            }
            else
            {
                return null;
            }
		}
		

        /* Internal helper functions */
        private bool FindDeviceLongName(string qualificationPathValue, ref string longPath)
        {
            bool pathFound = false;

            _HidGuid = new Guid();
            HIDNative.HidD_GetHidGuid(ref _HidGuid);

            IntPtr deviceInfoSet = DetectNative.SetupDiGetClassDevs(
                ref _HidGuid,
                IntPtr.Zero,
                IntPtr.Zero,
                DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_INTERFACEDEVICE);

            SP_DEVICE_INTERFACE_DATA deviceInfoData = new SP_DEVICE_INTERFACE_DATA();
            deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);

            // The loop ends only when enumeration runs out, so if several devices match, the last
            // one wins.
            for (int i = 0; ; i++)
            {
                bool success = DetectNative.SetupDiEnumDeviceInterfaces(
                    deviceInfoSet,
                    IntPtr.Zero,
                    ref _HidGuid,
                    i,
                    ref deviceInfoData);

                // ERROR_NO_MORE_ITEMS is the normal end. Any other failure throws.
                Validate(success, "SetupDiEnumDeviceInterfaces", ERROR_NO_MORE_ITEMS);
                if (!success)
                {
                    break;
                }

                int buffSize = 0;

                success = DetectNative.SetupDiGetDeviceInterfaceDetail(
                                    deviceInfoSet,
                                    ref deviceInfoData,
                                    IntPtr.Zero,
                                    0,
                                    ref buffSize,
                                    IntPtr.Zero);

                Validate(success, "SetupDiGetDeviceInterfaceDetail", ERROR_INSUFFICIENT_BUFFER);

                // cbSize must be the size of the fixed header, not buffSize. That is 6 on 32-bit
                // Unicode and 8 on 64-bit.
                IntPtr detailDataBuffer = Marshal.AllocHGlobal(buffSize);
                // Store cbSize in the first bytes of the array. The number of bytes varies with 32- and 64-bit systems.
                Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : IntPtr.Size);

                success = DetectNative.SetupDiGetDeviceInterfaceDetail(
                                    deviceInfoSet,
                                    ref deviceInfoData,
                                    detailDataBuffer,
                                    buffSize,
                                    ref buffSize,
                                    IntPtr.Zero);

                Validate(success, "SetupDiGetDeviceInterfaceDetail", 0);

                // Skip over cbsize (4 bytes) to get the address of the devicePathName.                 
                IntPtr pDevicePathName = detailDataBuffer + 4;
                // The path always starts 4 bytes in, right after cbSize, whatever the pointer
                // size.
                string currentDevicePath = Marshal.PtrToStringAuto(pDevicePathName);

                // Freed only after the path has been copied into a managed string.
                Marshal.FreeHGlobal(detailDataBuffer);

                // Device path contains VID and PID as a string representation, check for 
                // qualification path value and if found then device is available
                if (currentDevicePath.ToUpperInvariant().Contains(qualificationPathValue))
                {
                    longPath = currentDevicePath;
                    pathFound = true;
                }
            }

            DetectNative.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            return pathFound;
        }


        /// <summary>
        /// Throws only when the call failed with an error other than expectedErrorCode.
        /// </summary>
        private static void Validate(bool success, string functionName, int expectedErrorCode = 0)
        {
            // Do an immediate check for the last Win32 error
            if (!success)
            {
                var LastError = Marshal.GetLastWin32Error();

                // If cannot handle then throw detailed error information
                if (LastError != expectedErrorCode)
                {
                    throw new Exception(string.Format(
                        "{0} returned {1}",
                        functionName,
                        LastError));
                }
            }
        }

        #region IDisposable Implementation


		public void Dispose()
		{
            // The IsClosed checks make a second Dispose call skip the handles. The null checks
            // cover a device that was never found.
            if (readHandle != null && !readHandle.IsClosed)
            {
                readHandle.Close();
                readHandle.Dispose();
            }
            if (writeHandle != null && !writeHandle.IsClosed)
            {
                writeHandle.Close();
                writeHandle.Dispose();
            }

            // Zeroed once freed, so a second Dispose frees and closes nothing.
            Marshal.FreeHGlobal(nonManagedBuffer);
            nonManagedBuffer = IntPtr.Zero;
            Marshal.FreeHGlobal(nonManagedOverlapped);
            nonManagedOverlapped = IntPtr.Zero;
            HIDNative.CloseHandle(eventObject);
            eventObject = IntPtr.Zero;
		}


        #endregion
	}
}
