using System;
using System.Runtime.InteropServices;

namespace GARRILIX
{
    /// <summary>
    /// Result of every HOSTAPI call; 0 is success.
    /// </summary>
    public enum Status : int
    {
        Status_SUCCESS = 0,
        /// <summary>
        /// The unit did not answer in time.
        /// </summary>
        Status_HID_TIMEOUT = 2,
    }

    /// <summary>
    /// Kind of device the DLL lists and matches; the wireless units are internal devices.
    /// </summary>
    public enum DeviceType : int
    {
        DeviceType_Internal = 0,
    }

    /// <summary>
    /// Which fields of DeviceMatchData AvDllFindDevice compares.
    /// </summary>
    [Flags]
    public enum DeviceMatchBits : int
    {
        DeviceMatchBits_Serial = 0x01,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceMatchData
    {
        public DeviceType devtype;
        /// <summary>
        /// USB serial number of the unit.
        /// </summary>
        public uint serial;
    }

    /// <summary>
    /// Version of the DLL, filled by AvDllGetVersion; no caller reads its fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct avVersion
    {
    }

    /// <summary>
    /// Kind of reset for deviceReset; no caller names a value.
    /// </summary>
    public enum ResetMode : int
    {
    }

    /// <summary>
    /// Antenna selection: the main antenna or the second one.
    /// </summary>
    public enum RfAntennaDiversity : int
    {
        RfAntennaDiversity_Main = 0,
        RfAntennaDiversity_Second = 1,
    }

    /// <summary>
    /// RF transmit power level; 31 (0x1F) is the full available range.
    /// </summary>
    public enum PowerLevel : byte
    {
        PowerLevel_Max = 31,
    }

    /// <summary>
    /// Battery state of a unit, laid out as in the unit's battery reply (see
    /// MessageHelper.BatteryMessage); vbat is in millivolts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BattStatsBuf
    {
        public byte battState;
        public byte chargeState;
        public Int16 vbat;
        public Int16 pidac;
        public byte pidac_mult;
        public Int16 vterm;
    }

    /// <summary>
    /// Opcodes of the commands sent with commandSend.
    /// </summary>
    public enum CmdCode : byte
    {
        CmdCode_Pair = 0x40,
        CmdCode_Write_MAC_Dynamic_File = 0x6A,
    }

    /// <summary>
    /// A command or response: the opcode, three argument bytes and a 20-byte extended buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Command
    {
        public CmdCode opcode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] arguments;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] extendedBuffer;
    }

    /// <summary>
    /// State of a unit's MAC, one byte.
    /// </summary>
    public enum MacCtxtState : byte
    {
        MacCtxtState_Reserved = 0,
        MacCtxtState_Pair = 2,
        MacCtxtState_PairViaSynchro = 3,
        MacCtxtState_Active = 4,
    }
}
