using System;
using RenneVel;
using Xunit;

namespace RenneVel.Tests
{
    // DAQ cards and GPIB instruments on the NI DAQmx and VISA stand-ins.
    public class EquCheckDaqTests
    {
        private const string Usb = "USB0::0x0957::0x1796::MY58000001::INSTR";

        [Fact]
        public void DaqChecksCardReadsInputsAndWritesOutputs()
        {
            EquCheck equ = new EquCheck();
            Environment.SetEnvironmentVariable("STUB_DAQ_AI", "0.5,1,1.5,2,2.5,3,3.5,4");
            try
            {
                Assert.True(equ.CheckDAQ());
                Assert.Equal(new[] { 0.5, 1, 1.5, 2, 2.5, 3, 3.5, 4 }, equ.DAQ_GetVoltage(-10, 10));
                // Differential pairs the inputs: only the first half of the channels is read.
                Assert.Equal(new[] { 0.5, 1, 1.5, 2 }, equ.DAQ_GetDiffVoltage(-10, 10));
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUB_DAQ_AI", null);
            }

            equ.DAQ_SetDigitalPortValue(1, "port1", 0xA5);
            Assert.Equal(0xA5, equ.DAQ_GetDigitalPortValue(1));
            equ.DAQ_SetDigitalPortValue(1, "port1", 0x3C);
            Assert.Equal(0x3C, equ.DAQ_GetDigitalPortValue(1));
            Assert.ThrowsAny<Exception>(() => equ.DAQ_GetDigitalPortValue(9));

            // In range is written; outside 0-5 V or on a channel that is not there, the caller is told.
            equ.DAQ_SetAOVoltage(0, 2.5);
            Assert.ThrowsAny<Exception>(() => equ.DAQ_SetAOVoltage(0, 7.5));
            Assert.ThrowsAny<Exception>(() => equ.DAQ_SetAOVoltage(9, 1.0));
        }

        [Fact]
        public void FindResourcesFiltersAndCheckGpibMatches()
        {
            Environment.SetEnvironmentVariable("STUB_VISA_RESOURCES", "GPIB0::27::INSTR;GPIB0::INTFC;" + Usb);
            try
            {
                EquCheck equ = new EquCheck();
                Assert.Equal(new[] { "GPIB0::27::INSTR", "GPIB0::INTFC", Usb }, equ.FindResources());
                Assert.Equal(new[] { Usb }, equ.FindResources("USB"));
                Assert.Equal(new[] { "GPIB0::27::INSTR" }, equ.FindResources("GPIB"));

                bool isUsb = false;
                Assert.True(equ.CheckGPIB(Usb, ref isUsb));
                Assert.True(isUsb);
                Assert.False(equ.CheckGPIB("GPIB0::5::INSTR", ref isUsb));
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUB_VISA_RESOURCES", null);
            }
        }

        [Fact]
        public void FindResourcesAndCheckGpibRules()
        {
            Environment.SetEnvironmentVariable("STUB_VISA_RESOURCES", "GPIB0::27::INSTR;" + Usb);
            try
            {
                EquCheck equ = new EquCheck();
                // The filter ignores case; any other filter lists everything.
                Assert.Equal(new[] { Usb }, equ.FindResources("usb"));
                Assert.Equal(2, equ.FindResources("ASRL").Length);

                // Exact name only; the USB flag follows the resource found.
                bool isUsb = true;
                Assert.False(equ.CheckGPIB("GPIB0::27", ref isUsb));
                Assert.True(equ.CheckGPIB("GPIB0::27::INSTR", ref isUsb));
                Assert.False(isUsb);

                // Nothing present: one empty entry, and nothing checks true.
                Environment.SetEnvironmentVariable("STUB_VISA_RESOURCES", ";");
                Assert.Equal(new[] { "" }, equ.FindResources("GPIB"));
                Assert.False(equ.CheckGPIB("", ref isUsb));
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUB_VISA_RESOURCES", null);
            }
        }
    }
}
