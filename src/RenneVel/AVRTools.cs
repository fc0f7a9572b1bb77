/*
 * Drives USB-attached transmitter (TX) and receiver (RX) units through the GARRILIX.HOSTAPI layer:
 * power on and off, version, ID, link and battery reads, RF channel, power and antenna setup, raw
 * memory peek and poke, and pairing a TX with an RX by device ID or over RF. Most methods run one
 * open, work, close cycle: OpenDevice puts the serial into dmd, initializes the library, finds the
 * device and opens a handle, and CloseDevice closes that handle and shuts the library down.
 * Battery, power and charger methods repeat that sequence inline with AvDll calls instead. The
 * fields result, av_status, dmd and index are shared scratch state that many calls overwrite, so a
 * value left by one call is replaced by the next. The pairing methods chain several of these
 * cycles, first on the TX and then on the RX, with sleeps and polling loops that give the units
 * time to reset or change state.
 */
using System;
using System.Windows.Forms;
using System.Text;
namespace RenneVel
{
    public class AVRTools
    {
        /// <summary>
        /// Outcome of the last shared-state operation. OpenDevice, DeviceFind, _SetDeviceID and the
        /// pairing methods all write it, so callers that chain them see only the latest value.
        /// </summary>
        ERRCODE result;
        /// <summary>
        /// How AvDllFindDevice matches a device. The parameterless constructor matches by serial,
        /// which is why every lookup first stores the USB ID in dmd.serial.
        /// </summary>
        GARRILIX.DeviceMatchBits devicematchbits;
        /// <summary>
        /// Match criteria passed by ref to AvDllFindDevice. Its serial is rewritten before each
        /// lookup, and the device type is set in _AVRTools.
        /// </summary>
        GARRILIX.DeviceMatchData dmd;
        GARRILIX.Status av_status;
        /// <summary>
        /// Slot number filled by AvDllFindDevice in the methods that use the field rather than a
        /// local, such as DeviceFind and the battery reads.
        /// </summary>
        int index;
        /// <summary>
        /// Receives the node ID from systemDeviceIdGet in the pairing methods; nothing else reads
        /// it.
        /// </summary>
        uint pNodeId;

        public AVRTools(GARRILIX.DeviceMatchBits dmb)
        {
            devicematchbits = dmb;
            // Both constructors set the match bits first and then share the same field reset.
            _AVRTools();
        }
        public AVRTools()
        {
            devicematchbits = GARRILIX.DeviceMatchBits.DeviceMatchBits_Serial;
            _AVRTools();
        }
        /// <summary>
        /// Resets the shared state to a fresh DeviceMatchData of internal type, a success status,
        /// NOERR and zero index and node ID. Being public, it can also be called later to clear
        /// state left by earlier calls.
        /// </summary>
        public void _AVRTools()
        {
            dmd = new GARRILIX.DeviceMatchData();
            dmd.devtype = GARRILIX.DeviceType.DeviceType_Internal;
            av_status = GARRILIX.Status.Status_SUCCESS;
            result = ERRCODE.NOERR;
            index = 0;
            pNodeId = 0;
        }
        public ERRCODE RXPowerONOFF(uint devUSBID, bool v)
        {
            ERRCODE res = ERRCODE.ERR_UnKnow;
            // This local shadows the av_status field, so the power result below is judged on this
            // call's own status only.
            GARRILIX.Status av_status = GARRILIX.Status.Status_SUCCESS;
            int INDEX = 0;
            int device = 0;
            dmd.serial = devUSBID;//设置U序列号
            dmd.devtype = GARRILIX.DeviceType.DeviceType_Internal;//设置USB类型
            //启动设备
            GARRILIX.HOSTAPI.AvDllInitialize();
            // INDEX is the find slot, and device receives the handle from AvDllOpenDevice. The two
            // are kept separate, unlike OpenDevice, which hands back only the handle.
            av_status = GARRILIX.HOSTAPI.AvDllFindDevice(devicematchbits, ref dmd, ref INDEX);
            if (av_status == GARRILIX.Status.Status_SUCCESS)
            {
                av_status = GARRILIX.HOSTAPI.AvDllOpenDevice(ref dmd, INDEX, ref device);
                if (av_status != GARRILIX.Status.Status_SUCCESS)
                {
                    result = ERRCODE.ERR_RXOpenFail;
                }
                else
                {
                    if (v)
                        av_status = GARRILIX.HOSTAPI.systemPowerOn(device);
                    else
                        av_status = GARRILIX.HOSTAPI.systemPowerOff(device);

                    // The handle is closed only on the path that opened it; AvDllShutdown below
                    // runs on every path.
                    GARRILIX.HOSTAPI.AvDllCloseHandle(device);
                }

            }
            GARRILIX.HOSTAPI.AvDllShutdown();
            // The return value depends only on the last status seen. A failed find, a failed open
            // or a failed power call all return ERR_RxPowerOn, and an open failure also leaves
            // ERR_RXOpenFail in the result field.
            if (av_status == GARRILIX.Status.Status_SUCCESS)
                res = ERRCODE.NOERR;
            else
                res = ERRCODE.ERR_RxPowerOn;

            return res;
        }

        public ERRCODE Get_Device_Version(uint devUSBID, TestDevice.ProductType dev, Byte ids, out string version)
        {
            ERRCODE res;
            // Capacities come from the library's length constants, so the native call has room for
            // the full version and name strings.
            StringBuilder buffer_sversion = new StringBuilder(GARRILIX.HOSTAPI.VERSION_LENGTH);
            StringBuilder buffer_name = new StringBuilder(GARRILIX.HOSTAPI.APPNAME_LENGTH);
            version = "";
            int count = 0;
            // The handle starts at -1 and is passed to CloseDevice even when the open failed,
            // because the close below runs on both paths.
            int index = -1;
            res = OpenDevice(devUSBID, ref index);
            if (res == ERRCODE.NOERR)
            {
                GARRILIX.HOSTAPI.systemVersionAppNameGet(index, buffer_sversion, buffer_name);
                version = buffer_sversion.ToString();
                count = version.IndexOf('(');
                // The firmware string is cut just before the first '(' and the character preceding
                // it is dropped too; for "1.2.3 (build)" the result is "1.2.3". A string with no
                // '(' after its first character is kept whole.
                if (count > 0)
                    version = version.Substring(0, count - 1);
            }
            else
            {
                // On open failure the caller gets "0" as the version together with the open error.
                version = "0";
            }
            CloseDevice(index);
            return res;
        }
        public ERRCODE idAutoPair(uint USB_ID_TX, uint USB_ID_RX)
        {
            // With both IDs 0 each unit keeps its own device ID, and with both commit flags true
            // the TX ID and the RX pairing are written to non-volatile state.
            return _idAutoPair(USB_ID_TX, 0, USB_ID_RX, 0, true, true);
        }

        /// <summary>
        /// Pairs an RX to a TX by device ID. It reads the TX ID (or writes deviceidTX if it is
        /// non-zero), does the same for the RX, and then stores the TX ID as the RX's paired
        /// arbiter ID, commits, resets and powers the RX on. Each stage runs only while result is
        /// still NOERR.
        /// </summary>
        private ERRCODE _idAutoPair(uint USB_ID_TX, uint deviceidTX, uint USB_ID_RX, uint deviceidRX, bool commitTX, bool commitRX)
        {
            result = ERRCODE.NOERR;
            int INDEX = 0;

            // OpenDevice also writes result, so on success result is NOERR here, and on failure it
            // is replaced with ERR_NoTXDevice.
            if (OpenDevice(USB_ID_TX, ref INDEX) != ERRCODE.NOERR)
            {
                result = ERRCODE.ERR_NoTXDevice;
            }
            else
            {
                // A zero ID means that the unit's current ID is read, so deviceidTX then carries
                // the TX's real ID into the arbiter write further down.
                if (deviceidTX == 0)
                {
                    if (GARRILIX.HOSTAPI.systemDeviceIdGet(INDEX, ref deviceidTX, ref pNodeId) != GARRILIX.Status.Status_SUCCESS)
                        result = ERRCODE.ERR_GetTXIDFail;
                }
                else
                {
                    GARRILIX.HOSTAPI.systemDeviceIdSet(INDEX, ref deviceidTX);
                }
                CloseDevice(INDEX);
                // A commit here writes the ID, commits it and resets the transmitter, in one open
                // and close of its own.
                if (commitTX)
                {
                    // _SetDeviceID writes the shared result field. A failed commit leaves its
                    // error there, and the RX stages below are skipped.
                    _SetDeviceID(USB_ID_TX, deviceidTX, true);
                }
            }

            if (result == ERRCODE.NOERR)
            {
                // Opening also resets result, so the RX stage starts from its own open outcome.
                if (OpenDevice(USB_ID_RX, ref INDEX) != ERRCODE.NOERR)
                {
                    result = ERRCODE.ERR_RXOpenFail;
                }
                else
                {
                    if (deviceidRX == 0)
                    {

                        if (GARRILIX.HOSTAPI.systemDeviceIdGet(INDEX, ref deviceidRX, ref pNodeId) != GARRILIX.Status.Status_SUCCESS)
                            result = ERRCODE.ERR_GetRXIDFail;

                    }
                    else
                    {
                        GARRILIX.HOSTAPI.systemDeviceIdSet(INDEX, ref deviceidRX);
                    }
                    CloseDevice(INDEX);
                }

            }

            if (result == ERRCODE.NOERR)
            {
                if (commitRX)
                {
                    // The RX ID is written without a commit here, because the commit happens below
                    // together with the arbiter ID. Whatever _SetDeviceID leaves in result is
                    // replaced by the OpenDevice call that follows.
                    _SetDeviceID(USB_ID_RX, deviceidRX, false);
                }                
                if (OpenDevice(USB_ID_RX, ref INDEX) != ERRCODE.NOERR)
                {
                    result = ERRCODE.ERR_RXOpenFail;
                }
                else
                {

                    // Storing the TX's ID as the RX's arbiter ID is what ties the two units
                    // together. The commit persists both IDs before the reset.
                    GARRILIX.HOSTAPI.systemPairedArbDeviceIdSet(INDEX, ref deviceidTX);
                    GARRILIX.HOSTAPI.systemDeviceIdsCommit(INDEX);
                    // The 300 ms pause comes between the commit and the reset.
                    System.Threading.Thread.Sleep(300);
                    GARRILIX.HOSTAPI.systemReset(INDEX);
                    CloseDevice(INDEX);
                    // After the reset the RX drops off the bus. DeviceFind polls for it, with 5 as
                    // its timeout, before the power-on command is sent.
                    if (DeviceFind(USB_ID_RX, 5) == ERRCODE.NOERR)
                    {
                        result = OpenDevice(USB_ID_RX, ref INDEX);
                        if (result == ERRCODE.NOERR)
                        {
                            GARRILIX.HOSTAPI.systemPowerOn(INDEX);
                            // One second passes after the power-on before the handle is closed.
                            System.Threading.Thread.Sleep(1000);
                            CloseDevice(INDEX);
                        }
                        else
                        {
                            result = ERRCODE.ERR_RXOpenFail;
                        }
                    }
                    else
                        result = ERRCODE.ERR_NoRXDevice;
                }
            }

            return result;

        }
        /// <summary>
        /// Returns the raw vbat value from the battery-stats read for the given point, with no unit
        /// scaling. GetBatteryVoltage divides by 1000 instead.
        /// </summary>
        public ERRCODE Get_RX_Battery(uint devUSBID, byte point, ref float voltage)
        {
            return _Get_RX_Battery(devUSBID, point, ref voltage);
        }

        private ERRCODE _Get_RX_Battery(uint devUSBID, byte point, ref float voltage)
        {
            GARRILIX.BattStatsBuf vbatt = new GARRILIX.BattStatsBuf();
            int device = 0;
            result = ERRCODE.NOERR;
            GARRILIX.HOSTAPI.AvDllInitialize();
            dmd.serial = devUSBID;//设置U序列号
            // This uses the shared index field as the find slot, and a separate local for the open
            // handle.
            av_status = GARRILIX.HOSTAPI.AvDllFindDevice(devicematchbits, ref dmd, ref index);
            if (av_status == GARRILIX.Status.Status_SUCCESS)
            {
                av_status = GARRILIX.HOSTAPI.AvDllOpenDevice(ref dmd, index, ref device);
                if (av_status != GARRILIX.Status.Status_SUCCESS)
                {
                    result = ERRCODE.ERR_RXOpenFail;
                }
                else
                {
                    // A 500 ms wait follows the open before the battery query.
                    System.Threading.Thread.Sleep(500);
                    try
                    {
                        // An exception from the native call is caught. av_status then keeps the
                        // success from the open, but result is no longer NOERR, so none of the
                        // branches below run and voltage stays at the fixed 2900 set in the catch,
                        // returned with ERR_Battery_Workaround.
                        av_status = GARRILIX.HOSTAPI.batmanGetBattState(device, point, ref vbatt);
                    }
                    catch (Exception)
                    {
                        voltage = 2900;
                        result = ERRCODE.ERR_Battery_Workaround;
                    }
                    // Branch order matters. A good status with no exception gives the reading, a
                    // HID timeout gives the fixed 3900 with a workaround code, and any other
                    // failure gives 0 with ERR_Battery.
                    if (av_status == GARRILIX.Status.Status_SUCCESS && result == ERRCODE.NOERR)
                        voltage = vbatt.vbat;
                    else if (av_status == GARRILIX.Status.Status_HID_TIMEOUT)
                    {

                        voltage = 3900;
                        result = ERRCODE.ERR_Battery_Workaround;
                    }
                    else if (result == ERRCODE.NOERR)
                    {
                        voltage = 0;
                        result = ERRCODE.ERR_Battery;
                    }
                }
                av_status = GARRILIX.HOSTAPI.AvDllCloseHandle(device);

            }
            else
            {
                result = ERRCODE.ERR_NoTXorRXDevice;//查找TX和RX失败
            }
            GARRILIX.HOSTAPI.AvDllShutdown();
            return result;
        }

        /// <summary>
        /// Only checks that the device is present; it never opens it. One Initialize/Shutdown pair
        /// wraps the whole polling loop.
        /// </summary>
        public ERRCODE DeviceFind(uint devUSBID, int timeout)
        {
            DateTime dt1 = DateTime.Now; 
            result = ERRCODE.NOERR;
            dmd.serial = devUSBID;//设置U序列号
            GARRILIX.HOSTAPI.AvDllInitialize();
            TimeSpan ms;

            do
            {
                // The lookup is repeated about every 50 ms, and the loop ends as soon as a find
                // succeeds or the elapsed-time check fails.
                av_status = GARRILIX.HOSTAPI.AvDllFindDevice(devicematchbits, ref dmd, ref index);
                ms = DateTime.Now - dt1;
                System.Threading.Thread.Sleep(50);
            } while (ms.Seconds <= timeout && av_status != GARRILIX.Status.Status_SUCCESS);
            GARRILIX.HOSTAPI.AvDllShutdown();

            // av_status is the last lookup's status, so one success inside the window is enough to
            // return NOERR.
            if (av_status == GARRILIX.Status.Status_SUCCESS)
            {
                return ERRCODE.NOERR;
            }
            else
            {
                return ERRCODE.ERR_NoTXorRXDevice;//查找TX和RX失败
            }
           
        }

        /// <summary>
        /// Writes a device ID and, if Commit is set, also commits the stored IDs and resets the
        /// unit, all in one open and close. After the reset the unit must be found again before
        /// further use.
        /// </summary>
        private ERRCODE _SetDeviceID(uint devUSBID, uint ID, bool Commit)
        {
            result = ERRCODE.NOERR;
            int index = 0;
            result = OpenDevice(devUSBID, ref index);
            if (result == ERRCODE.NOERR)
            {
                // A failed ID write is reported as ERR_NoTXorRXDevice, and the commit and reset
                // are then skipped.
                if (GARRILIX.HOSTAPI.systemDeviceIdSet(index, ref ID) != GARRILIX.Status.Status_SUCCESS)
                    result = ERRCODE.ERR_NoTXorRXDevice;
                else if (Commit)
                {
                    GARRILIX.HOSTAPI.systemDeviceIdsCommit(index);
                    GARRILIX.HOSTAPI.systemReset(index);
                }
                CloseDevice(index);
            }

            return result;
        }

        /// <summary>
        /// Fills the caller's stats buffer from battery point 0; the scaled voltage computed
        /// alongside it is dropped.
        /// </summary>
        public ERRCODE GetBatteryInfo(uint devUSBID_RX, ref GARRILIX.BattStatsBuf vbatt)
        {
            float voltage = 0; 
            return _GetBatteryVoltage(devUSBID_RX, ref voltage, ref vbatt); 
        }
         

        /// <summary>
        /// Returns the voltage in volts and discards the stats buffer.
        /// </summary>
        public ERRCODE GetBatteryVoltage(uint devUSBID_RX, ref float voltage)
        {
            GARRILIX.BattStatsBuf vbattdata = new GARRILIX.BattStatsBuf();
            return _GetBatteryVoltage(devUSBID_RX, ref voltage, ref vbattdata); 
        }

        /// <summary>
        /// Shared body of the two battery wrappers. It reads point 0, scales vbat by 1/1000 (a vbat
        /// of 3712 gives 3.712), and uses the same timeout and failure fallbacks as
        /// _Get_RX_Battery, scaled the same way.
        /// </summary>
        ERRCODE _GetBatteryVoltage(uint devUSBID_RX, ref float voltage, ref GARRILIX.BattStatsBuf vbattdata)
        {
            int device = 0;
            result = ERRCODE.NOERR;
            GARRILIX.HOSTAPI.AvDllInitialize();
            dmd.serial = devUSBID_RX;//设置U序列号
            av_status = GARRILIX.HOSTAPI.AvDllFindDevice(devicematchbits, ref dmd, ref index);
            if (av_status == GARRILIX.Status.Status_SUCCESS)
            {
                av_status = GARRILIX.HOSTAPI.AvDllOpenDevice(ref dmd, index, ref device);
                if (av_status != GARRILIX.Status.Status_SUCCESS)
                {
                    result = ERRCODE.ERR_RXOpenFail;
                }
                else
                {
                    // Unlike _Get_RX_Battery, this read has no pause after the open and no
                    // exception handler.
                    av_status = GARRILIX.HOSTAPI.batmanGetBattState(device, 0, ref vbattdata);
                    if (av_status == GARRILIX.Status.Status_SUCCESS)
                        voltage = vbattdata.vbat / 1000.0f;
                    else if (av_status == GARRILIX.Status.Status_HID_TIMEOUT)
                    {
                        voltage = 3.9f;
                        result = ERRCODE.ERR_Battery_Workaround;
                    }
                    else
                    {
                        voltage = 0;
                        result = ERRCODE.ERR_Battery;
                    }
                    // The close status goes into av_status, replacing the battery-read status,
                    // which has already been mapped into result.
                    av_status = GARRILIX.HOSTAPI.AvDllCloseHandle(device);

                }
            }
            else
            {
                result = ERRCODE.ERR_NoTXorRXDevice;//查找TX和RX失败
            }
            GARRILIX.HOSTAPI.AvDllShutdown();
            
            return result;
        }
        /// <summary>
        /// Puts one unit into pairing mode with a single systemPair call.
        /// </summary>
        public ERRCODE DeviceintoPairingmode(uint devicdid)
        {
            int Index=0;
            ERRCODE errcode = ERRCODE.ERR_Pair;
            errcode = OpenDevice(devicdid, ref Index);
            // The outcome rests on the handle rather than on OpenDevice's return value: a handle
            // still 0 gives ERR_Pair, and otherwise only a successful systemPair gives NOERR.
            if (Index == 0)
                errcode = ERRCODE.ERR_Pair;
            else if (GARRILIX.HOSTAPI.systemPair(Index) == GARRILIX.Status.Status_SUCCESS)
            {
                errcode = ERRCODE.NOERR;
            }
            CloseDevice(Index);
            return errcode;
        }
        /// <summary>
        /// Reports NOERR only when the link-status read succeeds and returns a state of 1. A read
        /// failure, any other state or a zero handle all give ERR_Pair.
        /// </summary>
        public ERRCODE CheckPair(uint deviceidRX)
        {
            int Index = 0;
            byte linkstate = 0;
            ERRCODE errcode = ERRCODE.ERR_Pair;
            OpenDevice(deviceidRX, ref Index);
            if (Index == 0)
                errcode = ERRCODE.ERR_Pair;
            else if (GARRILIX.HOSTAPI.macGetLinkStatus(Index, ref linkstate) == GARRILIX.Status.Status_SUCCESS && linkstate == 1)
                errcode = ERRCODE.NOERR;
            CloseDevice(Index);
            return errcode;
        }
        public ERRCODE rfAutoPair(uint USB_ID_TX, uint USB_ID_RX)
        {
            // Channel 0 means no fixed channel is chosen, so the TX's current channel is read and
            // reused for the RX.
            return _rfAutoPair(USB_ID_TX, USB_ID_RX, 0);
        }

        public ERRCODE rfAutoPair(uint USB_ID_TX, uint USB_ID_RX, byte rfChannel)
        {
            return _rfAutoPair(USB_ID_TX, USB_ID_RX, rfChannel);
        }

        /// <summary>
        /// Pairs over RF in stages. It puts the TX into pairing, then the RX on the same fixed
        /// channel, waits up to 8 s for the RX to go Active, and finally returns both units to
        /// dynamic channel selection. A unit already Active skips its pairing step.
        /// </summary>
        private ERRCODE _rfAutoPair(uint USB_ID_TX, uint USB_ID_RX, byte rfChannel)
        {
            int INDEX = 0;
            DateTime dtnow;
            TimeSpan ts;
            result = ERRCODE.NOERR;
            GARRILIX.Command autoPair = new GARRILIX.Command();
            // The Pair command is sent with zeroed 3-byte arguments and a zeroed 20-byte extended
            // buffer; only the opcode is set.
            autoPair.arguments = new byte[3];
            autoPair.extendedBuffer = new byte[20];
            autoPair.opcode = GARRILIX.CmdCode.CmdCode_Pair;

            // Reserved is just the starting value. Each macGetMACState call replaces it before it
            // is tested.
            GARRILIX.MacCtxtState _macCtxtState = GARRILIX.MacCtxtState.MacCtxtState_Reserved;


            result = OpenDevice(USB_ID_TX, ref INDEX);
            if (result == ERRCODE.NOERR)
            {

                av_status = GARRILIX.HOSTAPI.macGetMACState(INDEX, ref _macCtxtState);

                // A TX already Active skips channel setup and the pair command. In that case
                // rfChannel keeps the value passed in, which is 0 from the two-argument overload.
                if (_macCtxtState != GARRILIX.MacCtxtState.MacCtxtState_Active)
                {
                    if (rfChannel == 0)
                    {
                        // Reading the current channel into rfChannel lets the RX stage below tune
                        // to the same channel.
                        GARRILIX.HOSTAPI.rfGetCurrentChannel(INDEX, ref rfChannel);
                    }
                    else
                    {
                        GARRILIX.HOSTAPI.rfFixedChannelSetup(INDEX, rfChannel);
                        // One second passes after the channel change before the pair command is
                        // sent.
                        System.Threading.Thread.Sleep(1000);
                    }
                    if (GARRILIX.HOSTAPI.commandSend(INDEX, ref autoPair) != GARRILIX.Status.Status_SUCCESS)
                        result = ERRCODE.ERR_NoTXDevice;
                    else
                    {
                        dtnow = System.DateTime.Now;
                        // The MAC state is polled every 50 ms until the TX reaches Pair or
                        // PairViaSynchro, or the library's IntoPairModeTimeout is reached.
                        do
                        {
                            System.Threading.Thread.Sleep(50);
                            av_status = GARRILIX.HOSTAPI.macGetMACState(INDEX, ref _macCtxtState);
                            if (_macCtxtState == GARRILIX.MacCtxtState.MacCtxtState_Pair || _macCtxtState == GARRILIX.MacCtxtState.MacCtxtState_PairViaSynchro)
                                break;

                            ts = System.DateTime.Now - dtnow;
                        } while (ts.Seconds < GARRILIX.HOSTAPI.IntoPairModeTimeout);

                        // Pair and PairViaSynchro, the two states the wait accepts, count as done.
                        if ((_macCtxtState != GARRILIX.MacCtxtState.MacCtxtState_Pair) && (_macCtxtState != GARRILIX.MacCtxtState.MacCtxtState_PairViaSynchro))
                        {
                            result = ERRCODE.ERR_NoTXDevice;
                        }
                    }

                }
                // The TX handle is closed before any early return, so a TX failure ends the method
                // without touching the RX.
                CloseDevice(INDEX);
                if (result != ERRCODE.NOERR)
                    return result;

                result = OpenDevice(USB_ID_RX, ref INDEX);
                if (result == ERRCODE.NOERR)
                {
                    av_status = GARRILIX.HOSTAPI.macGetMACState(INDEX, ref _macCtxtState);

                    if (_macCtxtState != GARRILIX.MacCtxtState.MacCtxtState_Active)
                    {
                        // The RX is always pinned to rfChannel here, whether that channel was
                        // given by the caller or read from the TX.
                        GARRILIX.HOSTAPI.rfFixedChannelSetup(INDEX, rfChannel);
                        System.Threading.Thread.Sleep(1000);

                        if (GARRILIX.HOSTAPI.commandSend(INDEX, ref autoPair) != GARRILIX.Status.Status_SUCCESS)
                            result = ERRCODE.ERR_NoRXDevice;
                        else
                        {
                            dtnow = System.DateTime.Now;
                            do
                            {
                                System.Threading.Thread.Sleep(50);
                                av_status = GARRILIX.HOSTAPI.macGetMACState(INDEX, ref _macCtxtState);
                                // The RX wait also accepts Active, since the RX may complete
                                // pairing straight into an active link.
                                if (_macCtxtState == GARRILIX.MacCtxtState.MacCtxtState_Pair || _macCtxtState == GARRILIX.MacCtxtState.MacCtxtState_Active)
                                    break;
                                ts = System.DateTime.Now - dtnow;
                            } while (ts.Seconds < GARRILIX.HOSTAPI.IntoPairModeTimeout);

                            if (_macCtxtState != GARRILIX.MacCtxtState.MacCtxtState_Pair && _macCtxtState != GARRILIX.MacCtxtState.MacCtxtState_Active)
                            {
                                result = ERRCODE.ERR_NoRXDevice;
                            }
                        }
                    }
                    CloseDevice(INDEX);
                }
                else
                {
                    result = ERRCODE.ERR_NoRXDevice;
                }
            }
            else
            {
                result = ERRCODE.ERR_NoTXDevice;

            }

            // A separate wait of up to 8 s then requires the RX to reach Active; reaching Pair
            // alone is not enough, and the method returns ERR_Pair otherwise.
            if (result == ERRCODE.NOERR)
            {
                dtnow = System.DateTime.Now;
                result = OpenDevice(USB_ID_RX, ref INDEX);
                if (result == ERRCODE.NOERR)
                {
                    do
                    {
                        System.Threading.Thread.Sleep(50);
                        av_status = GARRILIX.HOSTAPI.macGetMACState(INDEX, ref _macCtxtState);

                        if (_macCtxtState == GARRILIX.MacCtxtState.MacCtxtState_Active)
                            break;
                        ts = System.DateTime.Now - dtnow;
                    } while (ts.Seconds < 8);
                    if (_macCtxtState != GARRILIX.MacCtxtState.MacCtxtState_Active)
                    {
                        result = ERRCODE.ERR_Pair;
                    }
                    CloseDevice(INDEX);
                }

            }
            // Both units are switched back to dynamic channel selection. The status of these opens
            // and calls does not change result.
            if (result == ERRCODE.NOERR)
            {
                OpenDevice(USB_ID_TX, ref INDEX);
                GARRILIX.HOSTAPI.rfDynamicChannelSetup(INDEX);
                CloseDevice(INDEX);
                OpenDevice(USB_ID_RX, ref INDEX);
                GARRILIX.HOSTAPI.rfDynamicChannelSetup(INDEX);
                CloseDevice(INDEX);

            }

            return result;
        }
        /// <summary>
        /// Full form of ID pairing. A zero ID reads the unit's current one and a non-zero ID writes
        /// it, and each commit flag chooses whether that unit's ID is committed.
        /// </summary>
        public ERRCODE idAutoPair(uint USB_ID_TX, uint deviceidTX, uint USB_ID_RX, uint deviceidRX, bool commitTX, bool commitRX)
        {
            return _idAutoPair(USB_ID_TX, deviceidTX, USB_ID_RX, deviceidRX, commitTX, commitRX);
        }

        /// <summary>
        /// Same ID and arbiter writes as _idAutoPair, with the same effect of the shared result
        /// field on later stages. It ends after the RX reset, without waiting for the RX to
        /// reappear or powering it on. An RX open failure in the ID stage is reported as
        /// ERR_GetRXIDFail rather than ERR_RXOpenFail.
        /// </summary>
        public ERRCODE idFastPair(uint USB_ID_TX, uint deviceidTX, uint USB_ID_RX, uint deviceidRX, bool commitTX, bool commitRX)
        {
            result = ERRCODE.NOERR;
            int INDEX = 0;

            if (OpenDevice(USB_ID_TX, ref INDEX) != ERRCODE.NOERR)
            {
                result = ERRCODE.ERR_NoTXDevice;
            }
            else
            {
                if (deviceidTX == 0)
                {
                    if (GARRILIX.HOSTAPI.systemDeviceIdGet(INDEX, ref deviceidTX, ref pNodeId) != GARRILIX.Status.Status_SUCCESS)
                        result = ERRCODE.ERR_GetTXIDFail;
                }
                else
                {
                    GARRILIX.HOSTAPI.systemDeviceIdSet(INDEX, ref deviceidTX);
                }
                CloseDevice(INDEX);
                if (commitTX)
                {
                    _SetDeviceID(USB_ID_TX, deviceidTX, true);
                }
            }

            if (result == ERRCODE.NOERR)
            {
                if (OpenDevice(USB_ID_RX, ref INDEX) != ERRCODE.NOERR)
                {
                    result = ERRCODE.ERR_GetRXIDFail;
                }
                else
                {
                    if (deviceidRX == 0)
                    {

                        if (GARRILIX.HOSTAPI.systemDeviceIdGet(INDEX, ref deviceidRX, ref pNodeId) != GARRILIX.Status.Status_SUCCESS)
                            result = ERRCODE.ERR_GetRXIDFail;

                    }
                    else
                    {
                        GARRILIX.HOSTAPI.systemDeviceIdSet(INDEX, ref deviceidRX);
                    }
                    CloseDevice(INDEX);
                }

            }

            if (result == ERRCODE.NOERR)
            {
                if (commitRX)
                {
                    _SetDeviceID(USB_ID_RX, deviceidRX, false);
                }
                if (OpenDevice(USB_ID_RX, ref INDEX) != ERRCODE.NOERR)
                {
                    result = ERRCODE.ERR_RXOpenFail;
                }
                else
                {

                    GARRILIX.HOSTAPI.systemPairedArbDeviceIdSet(INDEX, ref deviceidTX);
                    GARRILIX.HOSTAPI.systemDeviceIdsCommit(INDEX);
                    // 300 ms between the commit and the reset, as in _idAutoPair. The RX is left
                    // resetting when the method returns.
                    System.Threading.Thread.Sleep(300);
                    GARRILIX.HOSTAPI.systemReset(INDEX);
                    CloseDevice(INDEX);
                }
            }

            return result;

        }

        /// <summary>
        /// Initializes the library, finds the device by serial and opens it, leaving the handle in
        /// handle. On success the library stays initialized until CloseDevice runs.
        /// </summary>
        public ERRCODE OpenDevice(uint devUSBID, ref int handle)
        {
            int INDEX = 0;
            result = ERRCODE.NOERR;
            dmd.serial = devUSBID;//设置U序列号
            GARRILIX.HOSTAPI.AvDllInitialize();
            // The find slot stays local, and only the opened handle goes back to the caller.
            av_status = GARRILIX.HOSTAPI.AvDllFindDevice(devicematchbits, ref dmd, ref INDEX);
            if (av_status == GARRILIX.Status.Status_SUCCESS)
            {
                av_status = GARRILIX.HOSTAPI.AvDllOpenDevice(ref dmd, INDEX, ref handle);
                if (av_status != GARRILIX.Status.Status_SUCCESS)
                {
                    result = ERRCODE.ERR_Opendevice;
                }
            }
            else
            {
                result = ERRCODE.ERR_NoTXorRXDevice;//查找TX和RX失败
            }
            return result;
        }
        /// <summary>
        /// Closes the handle and shuts the library down. Callers use it after every OpenDevice, and
        /// several also call it after a failed open.
        /// </summary>
        public void CloseDevice(int index)
        {
            GARRILIX.HOSTAPI.AvDllCloseHandle(index);
            GARRILIX.HOSTAPI.AvDllShutdown();
        }
        /// <summary>
        /// Checks that a device can be opened, and closes it again if so. Every open failure is
        /// reported as ERR_Opendevice.
        /// </summary>
        public ERRCODE OpenDevice_Test(uint devUSBID)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            if (OpenDevice(devUSBID, ref INDEX) != ERRCODE.NOERR)
                errcode = ERRCODE.ERR_Opendevice;
            else
                CloseDevice(INDEX);
            return errcode;
        }

        public ERRCODE SetAntenna(uint devUSBID, GARRILIX.RfAntennaDiversity No)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            errcode = OpenDevice(devUSBID, ref INDEX);
            if (errcode == ERRCODE.NOERR)
            {
                if (GARRILIX.HOSTAPI.rfAntennaDiversitySetup(INDEX, No) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_Antenna_No;
                CloseDevice(INDEX);

            }
            return errcode;
        }
        public ERRCODE SetTxPower(uint devUSBID, GARRILIX.PowerLevel Power)
        {
            // The power level enum is passed to the device as its byte value.
            return _SetTxPower(devUSBID, (Byte)Power);
        }
        private ERRCODE _SetTxPower(uint devUSBID, Byte Power)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            errcode = OpenDevice(devUSBID, ref INDEX);
            if (errcode == ERRCODE.NOERR)
            {

                if (GARRILIX.HOSTAPI.rfSetTxPower(INDEX, Power) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_rfSetTxPower;
                CloseDevice(INDEX);

            }
            return errcode;
        }
        public ERRCODE rfFixedChannelSetup(uint devUSBID, byte ch)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            errcode = OpenDevice(devUSBID, ref INDEX);
            if (errcode == ERRCODE.NOERR)
            {
                if (GARRILIX.HOSTAPI.rfFixedChannelSetup(INDEX, ch) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_rfFixedChannelSetup;
                CloseDevice(INDEX);

            }

            return errcode;
        }

        /// <summary>
        /// With power true, reads 11 single bytes from fixed device memory addresses into buffer[0]
        /// to buffer[10]. With power false, writes those same 11 bytes back to the same addresses
        /// in the same order. buffer needs at least 11 elements.
        /// </summary>
        public void ContinueRFSetup(uint USB_ID, bool power, ref byte[] buffer)
        {
            int INDEX = 0;
            // A one-byte scratch array carries each single-byte peek or poke.
            byte[] databuff = new byte[1];

            // On an open failure the method sets result and returns without reading or writing
            // buffer, and without calling CloseDevice.
            if (OpenDevice(USB_ID, ref INDEX) != ERRCODE.NOERR)
            {
                result = ERRCODE.ERR_NoTXDevice;
                return;
            }
            if (power)
            {
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 62640, 1, databuff);
                buffer[0] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 62466, 1, databuff);
                buffer[1] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 62467, 1, databuff);
                buffer[2] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 62465, 1, databuff);
                buffer[3] = databuff[0];

                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 62468, 1, databuff);
                buffer[4] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 62470, 1, databuff);
                buffer[5] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 62411, 1, databuff);
                buffer[6] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 62475, 1, databuff);
                buffer[7] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 61456, 1, databuff);
                buffer[8] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 61458, 1, databuff);
                buffer[9] = databuff[0];
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, 61459, 1, databuff);
                buffer[10] = databuff[0];
            }
            else
            {
                // The write order mirrors the read order, so a buffer saved with power true can be
                // written back unchanged.
                databuff[0] = buffer[0];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 62640, 1, databuff);
                databuff[0] = buffer[1];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 62466, 1, databuff);
                databuff[0] = buffer[2];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 62467, 1, databuff);
                databuff[0] = buffer[3];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 62465, 1, databuff);
                databuff[0] = buffer[4];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 62468, 1, databuff);
                databuff[0] = buffer[5];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 62470, 1, databuff);
                databuff[0] = buffer[6];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 62411, 1, databuff);
                databuff[0] = buffer[7];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 62475, 1, databuff);
                databuff[0] = buffer[8];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 61456, 1, databuff);
                databuff[0] = buffer[9];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 61458, 1, databuff);
                databuff[0] = buffer[10];
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, 61459, 1, databuff);
            }
            CloseDevice(INDEX);
        }

        public ERRCODE rfContinuousTransmitEnable(uint devUSBID, byte ch)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            errcode = OpenDevice(devUSBID, ref INDEX);
            if (errcode == ERRCODE.NOERR)
            {

                // A failure here is reported with the same ERR_rfFixedChannelSetup code as the
                // fixed-channel setup.
                if (GARRILIX.HOSTAPI.rfContinuousTransmitEnable(INDEX, ch) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_rfFixedChannelSetup;
                CloseDevice(INDEX);

            }
            return errcode;
        }
        public ERRCODE rfDynamicChannelSetup(uint devUSBID)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            errcode = OpenDevice(devUSBID, ref INDEX);
            if (errcode == ERRCODE.NOERR)
            {

                if (GARRILIX.HOSTAPI.rfDynamicChannelSetup(INDEX) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_rfDynamicChannelSetup;
                CloseDevice(INDEX);

            }

            return errcode;
        }
        /// <summary>
        /// Reads the unit's device ID into devID. The node ID is read too but discarded.
        /// </summary>
        public ERRCODE GetDeviceTxID(uint devUSBID, ref uint devID)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            uint pNodeID = 0;
            if (OpenDevice(devUSBID, ref INDEX) == ERRCODE.NOERR)
            {
                if (GARRILIX.HOSTAPI.systemDeviceIdGet(INDEX, ref devID, ref pNodeID) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_IDGet;
            }
            else
            {
                errcode = ERRCODE.ERR_Opendevice;
            }
            CloseDevice(INDEX);
            return errcode;
        }
        public ERRCODE GetDeviceAndArbRXID(uint devUSBID, ref uint devID, ref uint pPariArbID)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            uint pNodeID = 0;
            if (OpenDevice(devUSBID, ref INDEX) == ERRCODE.NOERR)
            {
                if (GARRILIX.HOSTAPI.systemDeviceIdGet(INDEX, ref devID, ref pNodeID) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_IDGet;
                else if (GARRILIX.HOSTAPI.systemPairedArbDeviceIdGet(INDEX, ref pPariArbID) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_Get_ArbiterID;
            }
            else
            {
                errcode = ERRCODE.ERR_Opendevice;
            }
            CloseDevice(INDEX);
            return errcode;
        }


        public ERRCODE Register_Peek(uint devUSBID, ushort addr, ref byte[] buffer)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            if (OpenDevice(devUSBID, ref INDEX) == ERRCODE.NOERR)
            {
                // The byte count comes from the buffer length cast to byte, so a 300-byte buffer
                // is requested as 44 bytes. The peek's own status is not reported back to the
                // caller.
                GARRILIX.HOSTAPI.MemoryPeek(INDEX, addr, (byte)buffer.Length, buffer);
            }
            else
            {
                errcode = ERRCODE.ERR_Opendevice;
            }
            CloseDevice(INDEX);
            return errcode;
        }
        public ERRCODE Register_Poke(uint devUSBID, ushort addr, byte[] buffer)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            if (OpenDevice(devUSBID, ref INDEX) == ERRCODE.NOERR)
            {
                // Same byte-length rule as Register_Peek. Only open failures show up in the return
                // value.
                GARRILIX.HOSTAPI.MemoryPoke(INDEX, addr, (byte)buffer.Length, buffer);
            }
            else
            {
                errcode = ERRCODE.ERR_Opendevice;
            }
            CloseDevice(INDEX);
            return errcode;
        }
        public ERRCODE Battery_Charge_Control(uint devUSB, bool charge)
        {
            return _Battery_Charge_Control(devUSB, charge);
        }
        private ERRCODE _Battery_Charge_Control(uint devUSBID, bool charge)
        {
            // Arrays sized to the library's slot count receive the listed devices' serials and the
            // per-slot counts.
            uint[] outDevsID = new uint[GARRILIX.HOSTAPI.NUM_DEVICE_SLOTS];
            UInt16[] devsCount = new UInt16[GARRILIX.HOSTAPI.NUM_DEVICE_SLOTS];
            byte j = 0;
            byte devIndex = 0;
            int device = 0;
            ERRCODE res = ERRCODE.ERR_UnKnow;
            GARRILIX.HOSTAPI.AvDllInitialize();
            GARRILIX.HOSTAPI.AvDllListDevices(GARRILIX.DeviceType.DeviceType_Internal, GARRILIX.HOSTAPI.NUM_DEVICE_SLOTS, devsCount, outDevsID);//获取当前USB与序列号信息
            // Finds the slot whose serial equals devUSBID and passes that slot number to the
            // charger call. If no slot matches, devIndex stays 0.
            for (j = 0; j < GARRILIX.HOSTAPI.NUM_DEVICE_SLOTS; j++)
            {
                if (outDevsID[j] == devUSBID)
                {
                    devIndex = j;
                    break;
                }
            }
            dmd.serial = devUSBID;//设置U序列号
            av_status = GARRILIX.HOSTAPI.AvDllFindDevice(devicematchbits, ref dmd, ref index);
            if (av_status == GARRILIX.Status.Status_SUCCESS)
            {
                av_status = GARRILIX.HOSTAPI.AvDllOpenDevice(ref dmd, index, ref device);
                if (av_status != GARRILIX.Status.Status_SUCCESS)
                {
                    res = ERRCODE.ERR_RXOpenFail;
                }
                else
                {
                    // charge selects which of the two charger calls is made, and only its success
                    // turns res into NOERR; a failed call leaves ERR_UnKnow.
                    if (charge)
                    {
                        if (GARRILIX.HOSTAPI.batmanStopCharger(device, devIndex) == GARRILIX.Status.Status_SUCCESS)
                            res = ERRCODE.NOERR;
                    }
                    else
                    {
                        if (GARRILIX.HOSTAPI.batmanStartCharger(device, devIndex) == GARRILIX.Status.Status_SUCCESS)//start charger
                            res = ERRCODE.NOERR;
                    }
                    GARRILIX.HOSTAPI.AvDllCloseHandle(device);
                }
            }
            else
            {
                res = ERRCODE.ERR_NoTXorRXDevice;//查找TX和RX失败
            }
            GARRILIX.HOSTAPI.AvDllShutdown();
            return res;
        }

        /// <summary>
        /// Reads the MAC state into devStatus. The close runs whether or not the open succeeded.
        /// </summary>
        public ERRCODE Get_Link_Statu(uint devUSBID, ref GARRILIX.MacCtxtState devStatus)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;
            if (OpenDevice(devUSBID, ref INDEX) == ERRCODE.NOERR)
            {
                if (GARRILIX.HOSTAPI.macGetMACState(INDEX, ref devStatus) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_GetMACState;
            }
            else
            {
                errcode = ERRCODE.ERR_Opendevice;
            }
            CloseDevice(INDEX);
            return errcode;
        }

        /// <summary>
        /// Sends a raw command and, if response_flag is set, fills response from the reply. result
        /// reports only whether the device opened, as ERR_NoTXDevice on failure for any device; the
        /// status of the send is not looked at.
        /// </summary>
        public ERRCODE commandSendAndGetResponse(uint device, byte[] command, ref byte[] response, bool response_flag)
        {
            result = ERRCODE.NOERR;
            int INDEX = 0;

            if (OpenDevice(device, ref INDEX) != ERRCODE.NOERR)
            {
                result = ERRCODE.ERR_NoTXDevice;
            }
            else
            {
                if (response_flag)
                    GARRILIX.HOSTAPI.commandSendAndGetResponse(INDEX, command, response);
                else
                    GARRILIX.HOSTAPI.commandSend(INDEX, command);

                CloseDevice(INDEX);
            }
            return result;
        }
        /// <summary>
        /// Runs one line in a hidden cmd.exe in the given folder, then sends "exit" and returns
        /// everything written to standard output. Standard error is read and dropped.
        /// </summary>
        public string DOScommand(string filepath, string strinput)
        {
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = "cmd.exe";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardInput = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.WorkingDirectory = filepath;
            proc.StartInfo.CreateNoWindow = true;
            string strOutput = null;
            proc.Start();
            // Asynchronous reading of standard error with no handler drains that pipe, so cmd
            // cannot block on a full error buffer while output is being read.
            proc.BeginErrorReadLine();
            proc.StandardInput.WriteLine(strinput);
            // Sending exit makes cmd end and close its output, which is what lets ReadToEnd
            // return.
            proc.StandardInput.WriteLine("exit");
            // Output is read to the end before WaitForExit, so the child never stalls on a full
            // output pipe while the parent waits.
            strOutput = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            proc.Close();
            return strOutput;
        }
        /// <summary>
        /// Sends power-off to the unit with the given USB ID. Only an open failure changes result,
        /// and it is reported as ERR_NoTXDevice.
        /// </summary>
        public ERRCODE systemPowerOff(uint device)
        {
            result = ERRCODE.NOERR;
            int INDEX = 0;

            if (OpenDevice(device, ref INDEX) != ERRCODE.NOERR)
            {
                result = ERRCODE.ERR_NoTXDevice;
            }
            else
            {
                GARRILIX.HOSTAPI.systemPowerOff(INDEX);
                CloseDevice(INDEX);
            }
            return result;
        }

        /// <summary>
        /// Returns the unit's MAC state in pState. Unlike Get_Link_Statu, it skips CloseDevice when
        /// the open fails.
        /// </summary>
        public ERRCODE macGetMACState(uint devUSBID, ref GARRILIX.MacCtxtState pState)
        {
            ERRCODE errcode = ERRCODE.NOERR;
            int INDEX = 0;

            errcode = OpenDevice(devUSBID, ref INDEX);
            if (errcode == ERRCODE.NOERR)
            {
                if (GARRILIX.HOSTAPI.macGetMACState(INDEX, ref pState) != GARRILIX.Status.Status_SUCCESS)
                    errcode = ERRCODE.ERR_GetMACState;
                CloseDevice(INDEX);
            }

            return errcode;
        }
         
         
        /// <summary>
        /// Pairs by ID without any commit or reset. The TX gets its own ID written back and then
        /// receives the Write_MAC_Dynamic_File command. The RX gets its own ID written back, the TX
        /// ID set as its paired arbiter ID, the same command, and then power-on.
        /// </summary>
        public ERRCODE _NewidAutoPair(uint USB_ID_TX, uint USB_ID_RX)
        {
            GARRILIX.Command command = new GARRILIX.Command();
            // Only the opcode of this command is set, and the same command object is sent to both
            // units.
            command.opcode = GARRILIX.CmdCode.CmdCode_Write_MAC_Dynamic_File;
            result = ERRCODE.NOERR;
            int INDEX = 0;
            uint NodeID = 0;
            uint IDtemp = 0;
            uint IDtempTX = 0;
            if (OpenDevice(USB_ID_TX, ref INDEX) != ERRCODE.NOERR)
            {
                result = ERRCODE.ERR_Opendevice;
                // If the TX cannot be opened, the method returns at once without calling
                // CloseDevice.
                return result;
            }
            // IDtempTX keeps the TX's ID and becomes the RX's arbiter ID below.
            if (GARRILIX.HOSTAPI.systemDeviceIdGet(INDEX, ref IDtempTX, ref NodeID) != GARRILIX.Status.Status_SUCCESS)
            {
                result = ERRCODE.ERR_GetTXIDFail;
            }
            else
            {
                GARRILIX.HOSTAPI.systemDeviceIdSet(INDEX, ref IDtempTX);
                GARRILIX.HOSTAPI.commandSend(INDEX, ref command);
            }
            CloseDevice(INDEX);

            if (result == ERRCODE.NOERR)
            {
                // If the RX cannot be opened, no CloseDevice is called on this path. The two paths
                // after a successful open each close the handle once.
                if (OpenDevice(USB_ID_RX, ref INDEX) != ERRCODE.NOERR)
                {
                    result = ERRCODE.ERR_RXOpenFail;
                }
                else if (GARRILIX.HOSTAPI.systemDeviceIdGet(INDEX, ref IDtemp, ref NodeID) != GARRILIX.Status.Status_SUCCESS)
                {
                    result = ERRCODE.ERR_GetRXIDFail;
                    CloseDevice(INDEX);
                }
                else
                {
                    // An RX reporting this exact ID value is refused with ERR_DeviceID_Abnormal,
                    // and nothing is written to it before the close.
                    if (IDtemp == 0xAAAAAAAA)
                    {
                        result = ERRCODE.ERR_DeviceID_Abnormal;
                    }
                    else
                    {
                        GARRILIX.HOSTAPI.systemDeviceIdSet(INDEX, ref IDtemp);
                        GARRILIX.HOSTAPI.systemPairedArbDeviceIdSet(INDEX, ref IDtempTX);
                        GARRILIX.HOSTAPI.commandSend(INDEX, ref command);
                        GARRILIX.HOSTAPI.systemPowerOn(INDEX);
                    }
                    CloseDevice(INDEX);
                }

            }

            return result;
        }
    }
}
