/*
 * Checks the byte layouts that CommandHelper and TestDevice build for each processor type, and how
 * BatteryMessage pulls fields out of a reply. Dev makes a device that differs only in McuType, so
 * each assertion shows how that type changes the message: its length, its wrapping, the payload
 * limits at which a builder returns null, and which reply bytes the parser reads.
 */
using System.Linq;
using RenneVel;
using Xunit;

// The message layouts of CommandHelper per processor, and BatteryMessage's reply parsing.
public class CommandHelperTests
{
    /// <summary>
    /// Only the McuType varies; the other arguments are the same for every device here.
    /// </summary>
    static TestDevice Dev(TestDevice.McuType p)
    {
        return new TestDevice(1, 2, p, TestDevice.ProductType.Headset, 0);
    }

    [Fact]
    public void CnxWrappingAndPayloadCap()
    {
        byte[] m = Dev(TestDevice.McuType.CNX).avrApplicationQueryFirmwareVersion();
        // A 62-byte message whose bytes after the first 26 must all be zero.
        Assert.Equal(62, m.Length);
        // header: version 1, length in words (capped 16 bytes), target 0x80, command 0x9EB93200 LE
        Assert.Equal(new byte[] { 1, 0, 4, 0, 0x80, 0, 0, 0x32, 0xB9, 0x9E }, m.Take(10));
        Assert.Equal(new byte[] { 0xFF, 0x0A, 0, 0xFD, 18, 7, 0, 5, 2, 5, 0, 0, 0, 0, 0, 0 }, m.Skip(10).Take(16));
        Assert.All(m.Skip(26), b => Assert.Equal(0, b));

        byte[] v = CommandHelper.cnxCommandCreate(CommandHelper.CnxCommandType.Version, null);
        Assert.Equal(new byte[] { 1, 0, 0, 0, 0x03, 0x01, 0x00, 0x23, 0x2D, 0xB3 }, v.Take(10));
        Assert.Equal(1, CommandHelper.cnxMaxGameVolume()[2]);
        // An undefined command type gives null.
        Assert.Null(CommandHelper.cnxCommandCreate((CommandHelper.CnxCommandType)99, null));
    }

    [Fact]
    public void PicDiagExWrappingAndPokeLengths()
    {
        byte[] poke = Dev(TestDevice.McuType.PIC32WinUsb).avrMemoryPokeCommand(0xF3CA, new byte[] { 0x80, 0x81 });
        // PIC32WinUsb messages are padded to 64 bytes.
        Assert.Equal(64, poke.Length);
        Assert.Equal(new byte[] { 0xC1, 4, 6, 0, 13, 0xFF, 11, 0, 0xFF, 4, 0, 0, 6, 0, 0xCA, 0xF3, 0x80, 0x81, 0 },
            poke.Take(19));

        TestDevice avr = Dev(TestDevice.McuType.AvrRx);
        Assert.Equal(new byte[] { 0xFF, 10, 0, 0xFF, 4, 0, 0, 5, 0, 0x34, 0x12, 0x42, 0 }, avr.avrMemoryPokeCommand(0x1234, new byte[] { 0x42 }).Take(13));
        // A 21-byte payload or a null payload gives null, while 1 byte is accepted.
        Assert.Null(avr.avrMemoryPokeCommand(0x1234, new byte[21]));
        Assert.Null(avr.avrMemoryPokeCommand(0x1234, null));
        Assert.Equal(new byte[] { 0xFF, 5, 0, 0xFD, 4, 0, 0, 5, 0x81, 0x12, 0xB1, 4 }, avr.avrSystemDeviceIdGet().Take(12));
        // A peek of 17 bytes gives null.
        Assert.Null(avr.avrMemoryPeekCommand(0, 17));

        // The dongle differs only in ProductType Transmitter, and the reset message changes in its
        // second and third bytes.
        TestDevice hset = Dev(TestDevice.McuType.PIC32Hid), dongle = new TestDevice(1, 2, TestDevice.McuType.PIC32Hid, TestDevice.ProductType.Transmitter, 0);
        Assert.Equal(new byte[] { 0xA1, 3, 1 }, hset.picResetToUSBAudioTestMode().Take(3));
        Assert.Equal(new byte[] { 0xA1, 4, 6 }, dongle.picResetToUSBAudioTestMode().Take(3));
    }

    [Fact]
    public void BatteryMessageParsing()
    {
        byte[] r = new byte[18];
        r[9] = 5; r[10] = 1; r[11] = 0x10; r[12] = 0x0F; r[13] = 0x34; r[14] = 0x12; r[15] = 3; r[16] = 0x68; r[17] = 0x10;
        var avr = new MessageHelper.BatteryMessage(Dev(TestDevice.McuType.AvrRx), r);
        Assert.Equal(MessageHelper.BatteryMessage.AvrBattState.BattState_Charge, avr.battState);
        // Little-endian pairs: bytes 11-12 (0x10, 0x0F) give vbat 0x0F10 = 3856, bytes 13-14 give
        // pidac 0x1234, bytes 16-17 give vterm 0x1068.
        Assert.Equal(new[] { 1, 3856, 0x1234, 3, 0x1068 }, new int[] { avr.chargeState, avr.vbat, avr.pidac, avr.pidac_mult, avr.vterm });

        // PIC32Hid reads vbat from bytes 7-8, giving 0x0E20, and leaves the other fields 0.
        r[7] = 0x20; r[8] = 0x0E;
        var pic = new MessageHelper.BatteryMessage(Dev(TestDevice.McuType.PIC32Hid), r);
        Assert.Equal(new[] { 0, 0x0E20, 0, 0, 0 }, new int[] { (int)pic.battState, pic.vbat, pic.pidac, pic.pidac_mult, pic.vterm });
        Assert.Equal(0, new MessageHelper.BatteryMessage(Dev(TestDevice.McuType.AvrTx), r).vbat);
        // AvrRx parsing reads up to index 17, so a 17-byte reply throws.
        Assert.Throws<System.IndexOutOfRangeException>(() => new MessageHelper.BatteryMessage(Dev(TestDevice.McuType.AvrRx), new byte[17]));
    }
}
