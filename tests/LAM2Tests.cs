using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LAM2Common;
using RenneVel;
using Xunit;

namespace RenneVel.Tests
{
    // The LAM2 board on the LAM2Serve stand-in (stubs/native/LAM2Serve.exe, on PATH).
    public class LAM2Tests
    {
        // Starts the stand-in with the given STUB_ name/value pairs; Dispose stops it.
        private sealed class Serve : IDisposable
        {
            private readonly Process process;

            public Serve(params string[] env)
            {
                new EquCheck().Close_AVServer();
                ProcessStartInfo info = new ProcessStartInfo("LAM2Serve.exe") { UseShellExecute = false };
                for (int i = 0; i < env.Length; i += 2)
                    info.EnvironmentVariables[env[i]] = env[i + 1];
                process = Process.Start(info);
                LAM2 lam2 = new LAM2();
                for (int i = 0; i < 100 && !lam2.Connected; i++)
                    Thread.Sleep(50);
            }

            public void Dispose()
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        // A raw command as a station sends it through Cmd_Set, and the board's reply.
        private static string Reply(LAM2 lam2, string cmd)
        {
            lam2.Cmd_Set(cmd);
            return Encoding.ASCII.GetString(lam2.receiveBuffer, 0, lam2.receiveLen);
        }

        private static string Hex(byte[] data, int offset, int count)
        {
            return string.Join(" ", data.Skip(offset).Take(count).Select(b => "0x" + b.ToString("X2"))) + "\0";
        }

        [Fact]
        public void IdentityWritesAndReadsBackNamesSerialAndVersionThenCommits()
        {
            LAM2 lam2 = new LAM2();
            new EquCheck().Close_AVServer();
            Assert.False(lam2.Connected);
            Assert.Equal("ERROR", lam2.accSerialNumber);
            Assert.Equal("ERROR", lam2.accHWVersion);
            // A service that takes the connection but never answers: false once the read times out.
            TcpListener silent = new TcpListener(IPAddress.Any, 8377);
            silent.Start();
            try
            {
                Assert.False(lam2.Cmd_Set("direct.param.get 0x41 0x1F"));
            }
            finally
            {
                silent.Stop();
            }

            using (new Serve())
            {
                Assert.True(lam2.Connected);
                Assert.Equal(1, lam2.Mode);
                // A shorter value after a longer one: the written terminator ends the string.
                lam2.accSerialNumber = "ACC-0042-LONG";
                lam2.accSerialNumber = "ACC-7";
                lam2.x890AModelName = "X890A";
                // Each version part is one hex byte: 10 and 255 must not come back as 16 or 597.
                lam2.accHWVersion = "10.2.255";
                Assert.Equal("ACC-7", lam2.accSerialNumber);
                Assert.Equal("X890A", lam2.x890AModelName);
                Assert.Equal("10.2.255", lam2.accHWVersion);

                lam2.ACC_Commite_ConfigParams();
                Assert.Equal("0x00000001\0", Reply(lam2, "direct.param.get 0x41 0x1F"));
            }
        }

        [Fact]
        public void FirmwareJumpsToBootloaderErasesProgramsCommitsAndReturnsToApplication()
        {
            byte[] image = new byte[300];
            new Random(5).NextBytes(image);
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, image);
            LAM2 lam2 = new LAM2();
            try
            {
                using (new Serve())
                {
                    // The authentication keys are the byte sums of these two serial fields.
                    lam2.accSerialNumber = "ACC-0042";
                    lam2.x890ASerialNumber = "X890-77";
                    Assert.True(lam2.bootJumpToBootloader());
                    Assert.Equal(0, lam2.Mode);
                    Assert.True(lam2.bootJumpToBootloader());

                    // Whole 4 KB sectors only: the 2 KB remainder is not erased or counted.
                    int counter = 0;
                    lam2.Erase_Flash(0x12000, 0x2800, ref counter);
                    Assert.Equal(0x2000, counter);

                    // A wrong response leaves flash access closed; programming answers a new challenge.
                    Assert.Equal("OK\0", Reply(lam2, "sys.direct.write 0x41 0x74000000 0x00"));
                    Assert.Equal("0x00000000\0", Reply(lam2, "direct.param.get 0x41 0x72"));
                    Assert.True(lam2.Macro_Program_Image(LAM2.Flash_Sector.App0Firmware, 4096, 0x12000, 0x2000, file, ref counter));
                    Assert.Equal(0x12000 + 300, counter);
                    Assert.Equal("0x00000001\0", Reply(lam2, "direct.param.get 0x41 0x72"));
                    Assert.Equal(Hex(image, 0, 16), Reply(lam2, "sys.flash.read 0x12000 16"));
                    Assert.Equal(Hex(image, 284, 16), Reply(lam2, "sys.flash.read 0x1211C 16"));
                    // Committed as image type 2 (firmware), one sector.
                    Assert.Equal("0x02 0x01\0", Reply(lam2, "sys.direct.read 0x41 0x79012000 2"));

                    Assert.True(lam2.bootJumpToApplication());
                    Assert.Equal(1, lam2.Mode);
                    // The application refuses the commit, and the caller is told.
                    Assert.False(lam2.Macro_Program_Image(LAM2.Flash_Sector.App0Data, 4096, 0x12000, 0x2000, file, ref counter));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AudioCalibrationsBalanceTheLevelsAndRefuseALevelBelowOne()
        {
            // Raw levels (V) that normalise to 357.1, 353.3, 350 and 353.3 on channels 0 to 3.
            float[] raw = { 357.1f * 768.8f / 353553f, 353.3f * 768.8f / 353553f, 350f * 763f / 353553f, 353.3f * 762.9f / 353553f, 0.5f, 0.25f };
            string levels = string.Join(",", raw.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
            float[] golden = { 353.553f, 353.553f, 353.553f, 353.553f };
            LAM2 lam2 = new LAM2();
            using (new Serve("STUB_LAM2_TSA", levels))
            {
                // Settings reach the board; an ADC gain out of range falls back to 0, DSP gain is 1.2 only.
                Assert.True(lam2.SetAudioSource(LAM2.AudioSource.ADC_LOOPBACK));
                Assert.True(lam2.SetHP_OutputEnable(LAM2.HP_Output.BothOn));
                lam2.AllADCInit(20);
                Assert.True(lam2.SetVoiceDSPGain(1.2f));
                Assert.False(lam2.SetVoiceDSPGain(1f));
                Assert.Equal("0x00000002\0", Reply(lam2, "direct.param.get 0x41 0x41"));
                Assert.Equal("0x00000003\0", Reply(lam2, "direct.param.get 0x41 0x4d"));
                Assert.Equal("0x00002000\0", Reply(lam2, "direct.param.get 0x41 0x45"));
                Assert.Equal("0x3F99999A\0", Reply(lam2, "direct.param.get 0x41 0x46"));

                Assert.True(lam2.TrimSetting());
                Assert.True(lam2.TSAMeasure());
                float[] adc = new float[6];
                lam2.GeADCAmplitude(ref adc);
                for (int i = 0; i < 6; i++)
                    Assert.Equal(raw[i] * 1000, adc[i], 2);

                // Golden: 0.01 steps toward each pair's mean until the pairs agree, then committed.
                float[] goldenTrim = { 1, 1, 1, 1 };
                float[] goldenVrms = new float[4];
                Assert.Equal(0, lam2.CalibrationGoldenValue(ref goldenTrim, ref goldenVrms, 10));
                Assert.Equal(new[] { 0.99, 1, 1.01, 1 }, goldenTrim.Select(t => Math.Round(t, 3)));
                Assert.True(Math.Abs(goldenVrms[0] - goldenVrms[2]) <= 0.7);
                Assert.Equal("0x00000001\0", Reply(lam2, "direct.param.get 0x41 0x5D"));

                // Trim: from unit trims, each trim scales its level to the golden one.
                for (int i = 0; i < 4; i++)
                    Assert.True(lam2.SetSpeakerTrimValue(1f, i + 2));
                float[] newTrim = new float[4];
                float[] measured = new float[4];
                Assert.Equal(0, lam2.Trim_Calibraion(new float[] { 1, 1, 1, 1 }, golden, 10, ref newTrim, ref measured));
                Assert.Equal(353.553 / 357.1, newTrim[0], 4);
                Assert.Equal(353.553 / 350, newTrim[2], 4);
                Assert.Equal(353.553, measured[0], 2);
                Assert.Equal(353.553, measured[2], 2);

                // A silent channel gives 2 from both.
                Assert.True(lam2.SetSpeakerTrimValue(0f, 2));
                Assert.Equal(2, lam2.Trim_Calibraion(new float[] { 1, 1, 1, 1 }, golden, 10, ref newTrim, ref measured));
                Assert.Equal(2, lam2.CalibrationGoldenValue(ref goldenTrim, ref goldenVrms, 10));
            }
        }

        [Fact]
        public void OedReadsSixResultsAndButtonsBelow540CountAsPressed()
        {
            LAM2 lam2 = new LAM2();
            using (new Serve("STUB_LAM2_OED", "1.5,-2.25,3,4.5,0,6.75", "STUB_LAM2_DVM", "300,539,540,1800"))
            {
                float[] oed = new float[6];
                int process = 0;
                Assert.True(lam2.OEDNoPinkTest(ref oed, ref process));
                Assert.Equal(new[] { 1.5f, -2.25f, 3f, 4.5f, 0f, 6.75f }, oed);
                Assert.Equal(31, process);

                // count is not reset: the two presses add to the caller's 1.
                bool[] check = null;
                int count = 1;
                float[] volts = new float[4];
                Assert.True(lam2.Check_Button(ref check, ref count, ref volts));
                Assert.Equal(new[] { true, true, false, false }, check);
                Assert.Equal(3, count);
                Assert.Equal(new float[] { 300, 539, 540, 1800 }, volts);
            }
        }

        [Fact]
        public void LaunchStartsServeUntilConnectedAndCloseStopsIt()
        {
            EquCheck equ = new EquCheck();
            try
            {
                Assert.True(equ.Launch_avserver());
                Assert.Single(Process.GetProcessesByName("LAM2Serve"));
                Assert.True(new LAM2().Connected);
            }
            finally
            {
                Assert.True(equ.Close_AVServer());
            }
            Assert.Empty(Process.GetProcessesByName("LAM2Serve"));
            Assert.False(new LAM2().Connected);

            // A LAM2Serve that never listens: false after the wait instead of waiting for ever.
            string dir = Path.Combine(Path.GetTempPath(), "serve-" + Guid.NewGuid().ToString("N"));
            string path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "LAM2Serve.exe"), "#!/bin/sh\nexit 0\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "LAM2Serve.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                Assert.False(equ.Launch_avserver());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }
    }
}
