/*
 * Checks the MT8852 class against readings set in environment variables before each test and
 * cleared after it. Env(true) names two VISA resources, a firmware string, a power reading, a
 * frequency offset and a PASS line for each BLE test name. The first test reads each value back,
 * including under a German culture. The second checks that an instance links only when its address
 * appears in a resource name. Each test clears the variables in a finally block, so later tests
 * start without them.
 */
using System;
using System.Linq;
using PellaVik.RenneVel;
using Xunit;

namespace RenneVel.Tests
{
    public class MT8852Tests
    {
        /// <summary>
        /// BLE_test's results are compared in order to these names with ",PASS" appended, so their
        /// count must match the six-slot results array.
        /// </summary>
        private static readonly string[] Tests = { "LEOP", "LEICD", "LEMI", "LESS", "LEPRI", "LEMP" };

        private static void Env(bool set)
        {
            // Passing null removes a variable, so Env(false) undoes every setting Env(true) makes.
            Environment.SetEnvironmentVariable("STUB_VISA_RESOURCES", set ? "GPIB0::27::INSTR;GPIB0::3::INSTR" : null);
            Environment.SetEnvironmentVariable("STUB_MT8852_FIRMWARE", set ? "4.20.007" : null);
            Environment.SetEnvironmentVariable("STUB_MT8852_POWER", set ? "-2.75" : null);
            Environment.SetEnvironmentVariable("STUB_MT8852_FREQOFF", set ? "-25000" : null);
            foreach (string test in Tests)
            {
                Environment.SetEnvironmentVariable("STUB_MT8852_" + test, set ? test + ",PASS" : null);
            }
        }

        [Fact]
        public void Mt8852GivesFirmwarePowerOffsetAndBleResults()
        {
            Env(true);
            try
            {
                MT8852 mt = new MT8852(27);
                Assert.True(mt.Linked);
                Assert.Equal("4.20.007", mt.FirmwareVersion());
                Assert.Equal(-2.75, mt.BT_power(2402));
                // The offset -25000 is expected back as -0.025, that is, divided by one million.
                // It is compared to nine decimal places to absorb floating-point error.
                Assert.Equal(-0.025, mt.RF_offset(2480), 9);
                // The instrument's decimal point holds under a comma-decimal culture too.
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    // A fractional frequency is used here, so formatting under de-DE is exercised
                    // along with parsing of the reading.
                    Assert.Equal(-2.75, mt.BT_power(2402.5));
                    Assert.Equal(-0.025, mt.RF_offset(2480), 9);
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                }

                string[] results = new string[6];
                Assert.True(mt.BLE_test(ref results));
                // TrimEnd drops trailing whitespace in each result, so only the test name and PASS
                // are compared.
                Assert.Equal(Tests.Select(t => t + ",PASS"), results.Select(r => r.TrimEnd()));
            }
            finally
            {
                Env(false);
            }
        }

        [Fact]
        public void Mt8852LinksOnlyToItsOwnAddress()
        {
            Env(true);
            try
            {
                // "::2::" is in neither name, though "2" is part of 27.
                MT8852 mt = new MT8852(2);
                Assert.False(mt.Linked);
                Assert.ThrowsAny<Exception>(() => mt.FirmwareVersion());
                Assert.True(new MT8852(3).Linked);
            }
            finally
            {
                Env(false);
            }
        }
    }
}
