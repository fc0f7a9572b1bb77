/*
 * Declares the managed entry points into the native hostapi_vmi library, which the runtime
 * resolves from the relative path DLL\\hostapi_vmi by adding the .dll extension, along with size
 * and timeout constants for callers. Every extern method returns a Status value directly. Apart
 * from AvDllInitialize, AvDllListDevices, AvDllOpenDevice, AvDllFindDevice, AvDllGetVersion and
 * AvDllShutdown, each one takes an int handle as its first argument. Values from the native side
 * come back through ref parameters, arrays the caller supplies, or StringBuilder buffers. The
 * class holds no state of its own, so any order between calls is left to the native library and
 * its callers.
 */
using System;
using System.Text;

namespace GARRILIX
{
    /// <summary>
    /// This class is for wrapper .NET class for access low layer unmanaged DLL and HOST API DLL.
    /// </summary>
    public class HOSTAPI
    {
        /// <summary>
        /// number of device slots
        /// </summary>
        public const int NUM_DEVICE_SLOTS = 4;

        /// <summary>
        /// version length
        /// </summary>
        public const int VERSION_LENGTH = 32;

        /// <summary>
        /// inter device app name length
        /// </summary>
        public const int APPNAME_LENGTH = 96;

        /// <summary>
        /// times (seconds) of into pair mode
        /// </summary>
        public const int IntoPairModeTimeout = 8;

        /// <summary>
        /// times (seconds) of device power on
        /// </summary>
        public const int RxPowerOnTimeout = 7;

        /// <summary>
        /// times (seconds) of TX power on
        /// </summary>
        public const int TxPowerOnTimeout = 7;

        /// <summary>
        /// Battery low level, 3.70V
        /// </summary>
        public const float BatteryLowLevel = 3.70f;

        /// <summary>
        /// This call takes no arguments. Like every import here, it reports its outcome only
        /// through the returned Status and throws nothing for a failed status, so callers must
        /// check the result themselves.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status AvDllInitialize();

        /// <summary>
        /// The ushort and uint arrays are blittable, so they are pinned and passed as pointers to
        /// their first elements, and native writes land directly in the caller's arrays. SizeConst
        /// = 4 equals NUM_DEVICE_SLOTS.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status AvDllListDevices(DeviceType dev, int count, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 4)] ushort[] devices, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 4)] uint[] unique_ids);

        /// <summary>
        /// Both ref arguments pass the address of the caller's variable, so anything the native
        /// side writes to pMatch or pId is visible in them after the call returns.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status AvDllOpenDevice(ref DeviceMatchData pMatch, int index, ref int pId);

        /// <summary>
        /// The bitmask is passed by value. As with AvDllOpenDevice, pMatch and pResult are passed
        /// by address.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status AvDllFindDevice(DeviceMatchBits bitmask, ref DeviceMatchData pMatch, ref int pResult);

        /// <summary>
        /// This takes the same kind of int handle that the per-device calls below take as their
        /// first argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status AvDllCloseHandle(int handle);
         
        /// <summary>
        /// Like AvDllInitialize, this is a library-wide call with no handle argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status AvDllShutdown();

        /// <summary>
        /// One call returns two uint values, through pDevID and pNodeID.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemDeviceIdGet(int handle, ref uint pDevID, ref uint pNodeID);

        /// <summary>
        /// The paired ID goes in by ref, so the native side receives a pointer to the caller's uint
        /// rather than the number itself. systemDeviceIdSet passes its value the same way.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemPairedArbDeviceIdSet(int handle, ref uint pPairedArbId);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemDeviceIdsCommit(int handle);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemDeviceIdSet(int handle, ref uint pDevId);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemPairedArbDeviceIdGet(int handle, ref uint pPairedArbId);
        
        /// <summary>
        /// avVersion is passed by reference so the native side can fill the caller's struct. No
        /// handle is needed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status AvDllGetVersion(ref avVersion pVersion);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemReset(int handle);

        /// <summary>
        /// ResetMode is an enum, so it is marshaled as its underlying integer value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status deviceReset(int handle, ResetMode reset);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status deviceVersion(int handle, ref uint pVersion);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemPowerOn(int handle);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemPowerOff(int handle);

        /// <summary>
        /// The channel comes back as a single byte through pChannel.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status rfGetCurrentChannel(int handle, ref byte pChannel);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status rfAntennaDiversitySetup(int handle, RfAntennaDiversity Antenna_No);

        /// <summary>
        /// The channel is sent as one byte, so only values 0 to 255 can be passed. The transmit
        /// power setter below has the same width.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status rfFixedChannelSetup(int handle, byte channel);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status rfDynamicChannelSetup(int handle);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status rfContinuousTransmitEnable(int handle, byte modulation);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status rfContinuousReceiveEnable(int handle);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status rfSetTxPower(int handle, byte power);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status rfRevertToFlashSettings(int handle);

        /// <summary>
        /// The buffer is a byte array passed by pointer, and SizeConst = 96 equals APPNAME_LENGTH.
        /// Because length is a byte, no single call can name more than 255 bytes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status MemoryPeek(int handle, ushort addr, byte length,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 96)] byte[] buffer);

        /// <summary>
        /// This mirrors MemoryPeek: same 16-bit address, byte length and 96-element marshaling
        /// hint, with the buffer's bytes going the other way.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status MemoryPoke(int handle, ushort addr, byte length,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 96)] byte[] buffer);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status macGetLinkStatus(int handle, ref byte pStatus);

        /// <summary>
        /// Both StringBuilders are marshaled as ANSI character buffers that the native side writes
        /// into, so each needs enough Capacity before the call. VERSION_LENGTH (32) and
        /// APPNAME_LENGTH (96) are the lengths this class defines.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemVersionAppNameGet(int handle,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder pVersion,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder pAppName);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status batmanStopCharger(int handle, byte nodeIds);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status batmanStartCharger(int handle, byte nodeIds);

        /// <summary>
        /// nodeIds is a single byte, and the result returns as a signed 16-bit value through pRslt.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status batmanGetChargerCal(int handle, byte nodeIds, ref Int16 pRslt);
 
        /// <summary>
        /// Here cal goes by reference, so the native side gets the address of the caller's Int16,
        /// not a copy of the value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status batmanSetChargerCal(int handle, byte nodeIds, ref Int16 cal);

        /// <summary>
        /// channel, turbo and type are each one byte, and the reading comes back as a signed 16-bit
        /// value in pSample.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status batmanSampleDvm(int handle, byte nodeIds, byte channel, byte turbo, byte type, ref Int16 pSample);
        
        /// <summary>
        /// BattStatsBuf is filled through its address. Its managed layout must match the native
        /// one, because the marshaler copies fields by position.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status batmanGetBattState(int handle, byte nodeIds, ref  BattStatsBuf pBattStatsBuf);

        /// <summary>
        /// This overload and the next two marshal the Command struct by reference, according to its
        /// declared layout.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status commandSend(int handle, ref Command pCommand);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status commandGetResponse(int handle, ref Command pResponse);

        /// <summary>
        /// One native call both sends pCommand and fills pResponse. The byte-array overloads below
        /// bind to the same exports.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status commandSendAndGetResponse(int handle, ref Command pCommand, ref Command pResponse);

        /// <summary>
        /// EntryPoint lets a raw byte buffer replace the Command struct.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi", EntryPoint = "commandSend")]
        public static extern Status commandSend(int handle, byte[] pCommand);

        /// <summary>
        /// Like the raw commandSend above, EntryPoint binds this byte-array overload to the same
        /// export as the struct version. Both arrays are pinned and passed as pointers, so
        /// pResponse must already be large enough for whatever the native side writes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi", EntryPoint = "commandSendAndGetResponse")]
        public static extern Status commandSendAndGetResponse(
            int handle,
            byte[] pCommand,
            byte[] pResponse);

        /// <summary>
        /// The timeout goes out as a uint by value. commandGetTimeout reads it back through a ref
        /// uint.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status commandSetTimeout(int handle, uint timeout);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status commandGetTimeout(int handle, ref uint timeout);

        /// <summary>
        /// systemPair and systemPairCancel take only the handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemPair(int handle);

        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status systemPairCancel(int handle);

        /// <summary>
        /// MacCtxtState is filled in place through its address.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status macGetMACState(int handle, ref MacCtxtState pState);

        /// <summary>
        /// enable is a byte rather than a bool, so the caller chooses the exact value sent.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLL\\hostapi_vmi")]
        public static extern Status macClearStats(int handle, byte nodeIds, byte enable);
    }
}
