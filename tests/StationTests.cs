/*
 * Checks that DebugLogger passes messages to the handler given to InitDebugLogger. It also checks
 * that EquCheck.CheckUART returns true only for a serial port that opens. The port is one end of a
 * pseudo-terminal pair that the socat tool makes inside the temporary directory, and socat is
 * killed when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace RenneVel.Tests
{
    // Debug messages to a handler, and a serial port checked on a pseudo-terminal.
    public class StationTests : InTempDirectory
    {
        [Fact]
        public void DebugMessageReachesTheHandler()
        {
            List<string> got = new List<string>();
            DebugLogger.InitDebugLogger((sender, message) => got.Add(message));
            DebugLogger.Log("LAM2 connected");
            Assert.Equal(new[] { "LAM2 connected" }, got);
        }

        [Fact]
        public void SerialPortIsThereWhenItOpens()
        {
            string port = Path.Combine(Dir, "ttyA");
            ProcessStartInfo info = new ProcessStartInfo("socat", "-d -d pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + port + "B");
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            using (Process socat = Process.Start(info))
            {
                try
                {
                    // Waits up to about five seconds (500 tries of 10 ms) for the B link to appear
                    // before using the port.
                    for (int i = 0; i < 500 && !File.Exists(port + "B"); i++)
                    {
                        Thread.Sleep(10);
                    }
                    EquCheck equ = new EquCheck();
                    Assert.True(equ.CheckUART(port, 115200, Parity.None, 8, StopBits.One));
                    // An empty name and a path with no device behind it both give false rather
                    // than an exception.
                    Assert.False(equ.CheckUART("", 115200, Parity.None, 8, StopBits.One));
                    Assert.False(equ.CheckUART(port + "C", 115200, Parity.None, 8, StopBits.One));
                }
                finally
                {
                    socat.Kill();
                    socat.WaitForExit();
                }
            }
        }
    }
}
