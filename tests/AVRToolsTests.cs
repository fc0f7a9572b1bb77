/*
 * Each fact calls AVRTools methods on the numbered units and checks the ERRCODE returned, then
 * reads the result back through other AVRTools calls, the Peek and State helpers, or HOSTAPI
 * directly. Inputs that the units take from STUB_HOSTAPI_* environment variables are set just
 * before the call that reads them and cleared right after, so later tests see the defaults. Most
 * facts end by checking which error code each call returns for the absent unit. The DOScommand
 * fact runs real shell commands in a fresh temporary folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GARRILIX;
using RenneVel;
using Xunit;

// The wireless units through AVRTools on the hostapi_vmi stand-in (default units
// 1001 and 1003 transmitters, 1002 and 1004 receivers), and DOScommand on the cmd.exe stand-in.
// Units keep their state for the whole run, so each test sets up what it reads.
public class AVRToolsTests
{
    /// <summary>
    /// Missing is a unit number the tests expect to be absent.
    /// </summary>
    const uint TX = 1001, RX = 1002, TX2 = 1003, RX2 = 1004, Missing = 9999;
    /// <summary>
    /// xUnit builds a new instance for each fact, so av is fresh in every test, while the units
    /// keep their state.
    /// </summary>
    readonly AVRTools av = new AVRTools();

    /// <summary>
    /// Fails the test unless Register_Peek returns NOERR, so callers compare only the byte.
    /// </summary>
    byte Peek(uint unit, ushort addr)
    {
        byte[] b = new byte[1];
        Assert.Equal(ERRCODE.NOERR, av.Register_Peek(unit, addr, ref b));
        return b[0];
    }

    MacCtxtState State(uint unit)
    {
        // Starts at MacCtxtState_Reserved, so a call that leaves s untouched shows as Reserved
        // rather than as a real state.
        MacCtxtState s = MacCtxtState.MacCtxtState_Reserved;
        Assert.Equal(ERRCODE.NOERR, av.macGetMACState(unit, ref s));
        return s;
    }

    [Fact]
    public void FindOpenPowerVersion()
    {
        HOSTAPI.AvDllShutdown();    // as in a fresh station process
        // With RX2 powered off, both battery reads return ERR_Battery_Workaround and a fixed
        // value: 3.9 from GetBatteryVoltage and 3900 from Get_RX_Battery, which reports
        // millivolts.
        Assert.Equal(ERRCODE.NOERR, av.RXPowerONOFF(RX2, false));
        float v = 0;
        Assert.Equal(ERRCODE.ERR_Battery_Workaround, av.GetBatteryVoltage(RX2, ref v));
        Assert.Equal(3.9f, v);
        Assert.Equal(ERRCODE.ERR_Battery_Workaround, av.Get_RX_Battery(RX2, 0, ref v));
        Assert.Equal(3900f, v);
        // Once RX2 is powered on, GetBatteryVoltage returns NOERR again.
        Assert.Equal(ERRCODE.NOERR, av.RXPowerONOFF(RX2, true));
        Assert.Equal(ERRCODE.NOERR, av.GetBatteryVoltage(RX2, ref v));
        Assert.Equal(ERRCODE.ERR_RxPowerOn, av.RXPowerONOFF(Missing, true));

        // An absent unit gives a different code for each call: ERR_NoTXorRXDevice from DeviceFind
        // and ERR_Opendevice from OpenDevice_Test.
        Assert.Equal(ERRCODE.NOERR, av.DeviceFind(RX, 0));
        Assert.Equal(ERRCODE.ERR_NoTXorRXDevice, av.DeviceFind(Missing, 0));
        Assert.Equal(ERRCODE.NOERR, av.OpenDevice_Test(TX));
        Assert.Equal(ERRCODE.ERR_Opendevice, av.OpenDevice_Test(Missing));

        string version;
        // The version comes back without its text after the space, so "4.5.6 (build 78)" gives
        // "4.5.6" and "4.5.7" passes whole. The variable is cleared right after each call.
        Environment.SetEnvironmentVariable("STUB_HOSTAPI_VERSION", "4.5.6 (build 78)");
        Assert.Equal(ERRCODE.NOERR, av.Get_Device_Version(TX, TestDevice.ProductType.Transmitter, 0, out version));
        Environment.SetEnvironmentVariable("STUB_HOSTAPI_VERSION", null);
        Assert.Equal("4.5.6", version);
        Environment.SetEnvironmentVariable("STUB_HOSTAPI_VERSION", "4.5.7");
        Assert.Equal(ERRCODE.NOERR, av.Get_Device_Version(TX, TestDevice.ProductType.Transmitter, 0, out version));
        Environment.SetEnvironmentVariable("STUB_HOSTAPI_VERSION", null);
        Assert.Equal("4.5.7", version);
        // For an absent unit, version is set to "0" rather than left null.
        Assert.Equal(ERRCODE.ERR_NoTXorRXDevice, av.Get_Device_Version(Missing, TestDevice.ProductType.Transmitter, 0, out version));
        Assert.Equal("0", version);
    }

    [Fact]
    public void PairById()
    {
        uint txId = 0, rxId = 0, arb = 0;
        // After idAutoPair, the receiver's arbiter ID must equal the transmitter's ID.
        Assert.Equal(ERRCODE.NOERR, av.idAutoPair(TX, RX));
        Assert.Equal(ERRCODE.NOERR, av.GetDeviceTxID(TX, ref txId));
        Assert.Equal(ERRCODE.NOERR, av.GetDeviceAndArbRXID(RX, ref rxId, ref arb));
        Assert.Equal(txId, arb);

        // Given IDs are written to both units and committed.
        Assert.Equal(ERRCODE.NOERR, av.idFastPair(TX2, 0x30000001, RX2, 0x40000001, true, true));
        Assert.Equal(ERRCODE.NOERR, av.GetDeviceTxID(TX2, ref txId));
        Assert.Equal(ERRCODE.NOERR, av.GetDeviceAndArbRXID(RX2, ref rxId, ref arb));
        // Expected order: TX2's ID, RX2's ID, then RX2's arbiter, which is TX2's ID.
        Assert.Equal(new uint[] { 0x30000001, 0x40000001, 0x30000001 }, new[] { txId, rxId, arb });

        // RX2 keeps its own ID 0x40000001 and takes TX's ID as its arbiter.
        Assert.Equal(ERRCODE.NOERR, av._NewidAutoPair(TX, RX2));
        Assert.Equal(ERRCODE.NOERR, av.GetDeviceTxID(TX, ref txId));
        Assert.Equal(ERRCODE.NOERR, av.GetDeviceAndArbRXID(RX2, ref rxId, ref arb));
        Assert.Equal(new[] { 0x40000001u, txId }, new[] { rxId, arb });

        // A receiver reading 0xAAAAAAAA is refused and keeps its arbiter.
        Assert.Equal(ERRCODE.NOERR, av.idFastPair(TX2, 0, RX2, 0xAAAAAAAA, false, true));
        Assert.Equal(ERRCODE.ERR_DeviceID_Abnormal, av._NewidAutoPair(TX, RX2));
        Assert.Equal(ERRCODE.NOERR, av.GetDeviceAndArbRXID(RX2, ref rxId, ref arb));
        // 0x30000001 is the ID the first idFastPair wrote to TX2.
        Assert.Equal(0x30000001u, arb);

        // Which side is absent decides the code: ERR_NoTXDevice for the transmitter,
        // ERR_RXOpenFail for the receiver. _NewidAutoPair reports an absent transmitter as
        // ERR_Opendevice.
        Assert.Equal(ERRCODE.ERR_NoTXDevice, av.idAutoPair(Missing, RX));
        Assert.Equal(ERRCODE.ERR_RXOpenFail, av.idAutoPair(TX, Missing));
        Assert.Equal(ERRCODE.ERR_Opendevice, av._NewidAutoPair(Missing, RX));
    }

    [Fact]
    public void PairOverTheAir()
    {
        // The receiver waits in pairing mode on a channel of its own, so only rfAutoPair links it.
        Assert.Equal(ERRCODE.NOERR, av.rfFixedChannelSetup(RX, 77));
        Assert.Equal(ERRCODE.NOERR, av.DeviceintoPairingmode(RX));
        Assert.Equal(ERRCODE.NOERR, av.rfFixedChannelSetup(TX, 76));
        Assert.Equal(ERRCODE.NOERR, av.DeviceintoPairingmode(TX));
        // TX, on channel 76, enters MacCtxtState_Pair, but RX, on 77, is not linked, so
        // CheckPair(RX) returns ERR_Pair.
        Assert.Equal(MacCtxtState.MacCtxtState_Pair, State(TX));
        Assert.Equal(ERRCODE.ERR_Pair, av.CheckPair(RX));

        // After rfAutoPair, RX is Active and its arbiter is TX's ID.
        Assert.Equal(ERRCODE.NOERR, av.rfAutoPair(TX, RX, 5));
        Assert.Equal(MacCtxtState.MacCtxtState_Active, State(RX));
        Assert.Equal(ERRCODE.NOERR, av.CheckPair(RX));
        uint txId = 0, rxId = 0, arb = 0;
        // The return codes are not checked here; only the IDs are compared.
        av.GetDeviceTxID(TX, ref txId);
        av.GetDeviceAndArbRXID(RX, ref rxId, ref arb);
        Assert.Equal(txId, arb);

        // For an absent unit, both DeviceintoPairingmode and CheckPair return ERR_Pair.
        // rfAutoPair, called without its third argument, returns ERR_NoTXDevice.
        Assert.Equal(ERRCODE.ERR_Pair, av.DeviceintoPairingmode(Missing));
        Assert.Equal(ERRCODE.ERR_Pair, av.CheckPair(Missing));
        Assert.Equal(ERRCODE.ERR_NoTXDevice, av.rfAutoPair(Missing, RX));
    }

    [Fact]
    public void Battery()
    {
        // The value is in millivolts: 3712 reads as 3.712 from GetBatteryVoltage and as 3712 from
        // Get_RX_Battery.
        Environment.SetEnvironmentVariable("STUB_HOSTAPI_VBAT", "3712");
        float v = 0;
        BattStatsBuf b = new BattStatsBuf();
        Assert.Equal(ERRCODE.NOERR, av.GetBatteryVoltage(RX, ref v));
        // The float is compared to three decimal places because 3.712f widened to double is not
        // exactly 3.712.
        Assert.Equal(3.712, v, 3);
        Assert.Equal(ERRCODE.NOERR, av.Get_RX_Battery(RX, 0, ref v));
        Assert.Equal(3712f, v);
        // false starts the charger, true stops it.
        Assert.Equal(ERRCODE.NOERR, av.Battery_Charge_Control(RX, false));
        Assert.Equal(ERRCODE.NOERR, av.GetBatteryInfo(RX, ref b));
        // While charging, chargeState is 1 and vbat carries the same millivolts.
        Assert.Equal(new[] { 1, 3712 }, new int[] { b.chargeState, b.vbat });
        Assert.Equal(ERRCODE.NOERR, av.Battery_Charge_Control(RX, true));
        Assert.Equal(ERRCODE.NOERR, av.GetBatteryInfo(RX, ref b));
        Environment.SetEnvironmentVariable("STUB_HOSTAPI_VBAT", null);
        // After the charger is stopped, chargeState reads 0.
        Assert.Equal(0, b.chargeState);

        Assert.Equal(ERRCODE.ERR_NoTXorRXDevice, av.GetBatteryVoltage(Missing, ref v));
        Assert.Equal(ERRCODE.ERR_NoTXorRXDevice, av.Get_RX_Battery(Missing, 0, ref v));
        Assert.Equal(ERRCODE.ERR_NoTXorRXDevice, av.Battery_Charge_Control(Missing, true));
    }

    [Fact]
    public void RfSetup()
    {
        // RfAntennaDiversity_Second shows as 0x81 in register 0xF3CA, and PowerLevel_Max as 31 in
        // 0xF3D3.
        Assert.Equal(ERRCODE.NOERR, av.SetAntenna(TX2, RfAntennaDiversity.RfAntennaDiversity_Second));
        Assert.Equal(0x81, Peek(TX2, 0xF3CA));
        Assert.Equal(ERRCODE.NOERR, av.SetTxPower(TX2, PowerLevel.PowerLevel_Max));
        Assert.Equal(31, Peek(TX2, 0xF3D3));

        int h = 0;
        byte ch = 0;
        Assert.Equal(ERRCODE.NOERR, av.rfFixedChannelSetup(TX2, 3));
        // The channel is read through HOSTAPI with a handle from OpenDevice, and the handle is
        // closed before the assert.
        av.OpenDevice(TX2, ref h);
        HOSTAPI.rfGetCurrentChannel(h, ref ch);
        av.CloseDevice(h);
        Assert.Equal(3, ch);
        // The channel that rfDynamicChannelSetup picks is taken from STUB_HOSTAPI_CHANNEL, so 11
        // reads back.
        Environment.SetEnvironmentVariable("STUB_HOSTAPI_CHANNEL", "11");
        Assert.Equal(ERRCODE.NOERR, av.rfDynamicChannelSetup(TX2));
        Environment.SetEnvironmentVariable("STUB_HOSTAPI_CHANNEL", null);
        av.OpenDevice(TX2, ref h);
        HOSTAPI.rfGetCurrentChannel(h, ref ch);
        av.CloseDevice(h);
        Assert.Equal(11, ch);

        // Continuous transmit changes the eleven registers that ContinueRFSetup saves and restores.
        ushort[] regs = { 0xF4B0, 0xF402, 0xF403, 0xF401, 0xF404, 0xF406, 0xF3CB, 0xF40B, 0xF010, 0xF012, 0xF013 };
        // Each register gets a distinct value i + 1, from 1 to 11, so saved must list them in the
        // order of regs.
        for (int i = 0; i < regs.Length; i++)
            Assert.Equal(ERRCODE.NOERR, av.Register_Poke(TX2, regs[i], new[] { (byte)(i + 1) }));
        byte[] saved = new byte[11];
        av.ContinueRFSetup(TX2, true, ref saved);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }, saved);
        // Continuous transmit puts 0x0A into 0xF010, which held 9, so the restore below has
        // something to undo.
        Assert.Equal(ERRCODE.NOERR, av.rfContinuousTransmitEnable(TX2, 0));
        Assert.Equal(0x0A, Peek(TX2, 0xF010));
        // With false, ContinueRFSetup writes saved back, and every register must again hold i + 1.
        av.ContinueRFSetup(TX2, false, ref saved);
        for (int i = 0; i < regs.Length; i++)
            Assert.Equal(i + 1, Peek(TX2, regs[i]));

        byte[] block = new byte[4];
        // A four-byte poke at 0x2000 must read back whole through a four-byte peek.
        Assert.Equal(ERRCODE.NOERR, av.Register_Poke(TX2, 0x2000, new byte[] { 9, 8, 7, 6 }));
        Assert.Equal(ERRCODE.NOERR, av.Register_Peek(TX2, 0x2000, ref block));
        Assert.Equal(new byte[] { 9, 8, 7, 6 }, block);

        Assert.Equal(ERRCODE.ERR_NoTXorRXDevice, av.SetAntenna(Missing, RfAntennaDiversity.RfAntennaDiversity_Main));
        // An absent unit gives ERR_NoTXorRXDevice from SetAntenna but ERR_Opendevice from
        // Register_Peek.
        Assert.Equal(ERRCODE.ERR_Opendevice, av.Register_Peek(Missing, 0x2000, ref block));
    }

    [Fact]
    public void RawCommandAndLinkState()
    {
        byte[] pair = new byte[24], response = new byte[24];
        // Only the first byte of the 24-byte command is set, to CmdCode_Pair.
        pair[0] = (byte)CmdCode.CmdCode_Pair;
        Assert.Equal(ERRCODE.NOERR, av.rfFixedChannelSetup(TX2, 79));
        Assert.Equal(ERRCODE.NOERR, av.rfDynamicChannelSetup(RX2));
        // With the last argument false, the call still returns NOERR and moves TX2 into
        // MacCtxtState_Pair.
        Assert.Equal(ERRCODE.NOERR, av.commandSendAndGetResponse(TX2, pair, ref response, false));
        Assert.Equal(MacCtxtState.MacCtxtState_Pair, State(TX2));
        Assert.Equal(ERRCODE.NOERR, av.commandSendAndGetResponse(RX2, pair, ref response, true));
        // RX2's response must begin with 0x40 then 0.
        Assert.Equal(new byte[] { 0x40, 0 }, new[] { response[0], response[1] });
        MacCtxtState s = MacCtxtState.MacCtxtState_Reserved;
        // Get_Link_Statu reports the same MAC state, Pair, for RX2.
        Assert.Equal(ERRCODE.NOERR, av.Get_Link_Statu(RX2, ref s));
        Assert.Equal(MacCtxtState.MacCtxtState_Pair, s);

        // An absent unit gives a different code for each call: ERR_NoTXDevice, ERR_Opendevice and
        // ERR_NoTXorRXDevice.
        Assert.Equal(ERRCODE.ERR_NoTXDevice, av.commandSendAndGetResponse(Missing, pair, ref response, true));
        Assert.Equal(ERRCODE.ERR_Opendevice, av.Get_Link_Statu(Missing, ref s));
        Assert.Equal(ERRCODE.ERR_NoTXorRXDevice, av.macGetMACState(Missing, ref s));
    }

    [Fact]
    public async Task DosCommand()
    {
        // A GUID in the name gives each run a folder of its own.
        string dir = Path.Combine(Path.GetTempPath(), "dos-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // pwd prints the working folder, so dir in the output shows that the command ran
            // there.
            string output = av.DOScommand(dir, "echo hello && pwd");
            Assert.Contains("hello", output);
            Assert.Contains(dir, output);
            // Much more on standard error than a pipe holds must not stall the command.
            Task<string> task = Task.Run(() => av.DOScommand(dir, "head -c 200000 /dev/zero >&2; echo done"));
            // WhenAny returns the task that ends first, so if the 20-second delay wins, the
            // command has stalled and Assert.Same fails.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(20000)));
            Assert.Contains("done", await task);
        }
        finally
        {
            // Directory.Delete without recursion needs an empty folder, and these commands create
            // no files in it.
            Directory.Delete(dir);
        }
    }
}
