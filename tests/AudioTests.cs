/*
 * Plays, tones and records sound through AudioConnon and stores FGTestValue settings, then checks
 * the results by reading WAV files and endpoint volumes back. Each instance makes a fresh
 * temporary directory, makes it the current directory and sets the STUB_AUDIO_* variables that
 * list the render and capture endpoints and name the file that receives played audio. Dispose
 * clears those variables, restores the directory and deletes the folder, in that order. Ramp and
 * MakeWav build input WAVs, ReadAll turns a WAV back into floats, Frequency estimates pitch, and
 * Volume finds an endpoint's volume control by its exact friendly name through NAudio.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using RenneVel;
using Xunit;

// Sound through AudioConnon, and FGTestValue settings, on the sound-card stand-in.
public class AudioTests : IDisposable
{
    /// <summary>
    /// The full friendly name, second in STUB_AUDIO_RENDER, so the tests expect index 1 for it.
    /// </summary>
    const string Headset = "Headset Earphone (Wireless Headset USB Audio Device)";
    /// <summary>
    /// A GUID per instance keeps each test's files apart.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "audio-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Field initialisers run before the constructor body, so this holds the directory from before
    /// the change below.
    /// </summary>
    readonly string cwd = Environment.CurrentDirectory;
    readonly string played;

    public AudioTests()
    {
        Directory.CreateDirectory(dir);
        // Relative names such as "fg.dat" and "record.wav" resolve into the temporary folder,
        // which is where the tests read them.
        Environment.CurrentDirectory = dir;
        played = Path.Combine(dir, "played.wav");
        Environment.SetEnvironmentVariable("STUB_AUDIO_OUT", played);
        // The order of this semicolon-separated list gives the ids the tests assert: Realtek
        // Speakers 0, the headset 1.
        Environment.SetEnvironmentVariable("STUB_AUDIO_RENDER", "Realtek Speakers;" + Headset);
        Environment.SetEnvironmentVariable("STUB_AUDIO_CAPTURE", "Realtek Mic;Headset Microphone (Wireless Headset)");
    }

    public void Dispose()
    {
        // STUB_AUDIO_IN is set only by the recording test but is cleared for every test.
        foreach (string v in new[] { "STUB_AUDIO_OUT", "STUB_AUDIO_RENDER", "STUB_AUDIO_CAPTURE", "STUB_AUDIO_IN" })
            Environment.SetEnvironmentVariable(v, null);
        // The current directory is restored before the delete so the process is not left inside a
        // removed folder.
        Environment.CurrentDirectory = cwd;
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Sample i is i*37-9000, so 800 samples run from -9000 to 20563; for larger n the unchecked
    /// cast wraps past 32767 instead of throwing.
    /// </summary>
    static short[] Ramp(int n)
    {
        short[] s = new short[n];
        for (int i = 0; i < n; i++)
            s[i] = (short)(i * 37 - 9000);
        return s;
    }

    string MakeWav(string name, WaveFormat format, short[] samples)
    {
        string path = Path.Combine(dir, name);
        using (WaveFileWriter w = new WaveFileWriter(path, format))
            w.WriteSamples(samples, 0, samples.Length);
        return path;
    }

    static float[] ReadAll(string path, out WaveFormat format)
    {
        using (WaveFileReader r = new WaveFileReader(path))
        {
            format = r.WaveFormat;
            // SampleCount is per channel, so it is multiplied by the channel count; Read may
            // return fewer, hence the resize to n.
            float[] s = new float[r.SampleCount * format.Channels];
            // NAudio's 16-bit sample provider divides by 32768, which is why the tests compare
            // against src[i] / 32768f.
            int n = r.ToSampleProvider().Read(s, 0, s.Length);
            Array.Resize(ref s, n);
            return s;
        }
    }

    // Rises from below -0.05 to above 0.05 per second in the first channel, first to last rise.
    static double Frequency(float[] s, WaveFormat f)
    {
        // The ±0.05 band is a hysteresis: a rise counts only after the signal has first gone below
        // -0.05, so small noise around zero is not counted.
        int up = 0, first = 0, last = 0;
        bool low = false;
        for (int i = 0; i < s.Length / f.Channels; i++)
        {
            float v = s[i * f.Channels];
            if (v < -0.05f)
                low = true;
            else if (v > 0.05f && low)
            {
                // Only the first rise sets first; later rises move last.
                first = up++ == 0 ? i : first;
                last = i;
                low = false;
            }
        }
        // The up-1 whole periods between the first and last rise, in samples, give the rate; for
        // example 11 rises with last-first = 500 at 22050 Hz give 10*22050/500 = 441 Hz.
        return (up - 1) * (double)f.SampleRate / (last - first);
    }

    static AudioEndpointVolume Volume(DataFlow flow, string name)
    {
        foreach (MMDevice d in new MMDeviceEnumerator().EnumerateAudioEndPoints(flow, DeviceState.Active))
            if (d.FriendlyName == name)
                return d.AudioEndpointVolume;
        return null;
    }

    [Fact]
    public void SpeakerAndMicIdsFindTheNamedEndpointAndSetItsVolume()
    {
        AudioConnon audio = new AudioConnon();
        PCBATestValue pcba = new PCBATestValue { SPK_Vol = 80, MIC_Vol = 60 };
        FGTestValue fg = new FGTestValue("fg.dat", 15, 7725) { MIC_Vol = 40 };
        // Muting first lets the assertion after getSpeakerID show that the call unmutes the
        // endpoint.
        Volume(DataFlow.Render, Headset).Mute = true;
        int id = -1;

        // A part of the name is enough to match; id is reset to -1 before each call to show the
        // call writes it.
        Assert.True(audio.getSpeakerID("Headset", ref id, 0.3f));
        Assert.Equal(1, id);
        Assert.False(Volume(DataFlow.Render, Headset).Mute);
        Assert.Equal(0.3f, Volume(DataFlow.Render, Headset).MasterVolumeLevelScalar);
        id = -1;
        // The PCBATestValue overload turns SPK_Vol 80 into a 0.8 scalar.
        Assert.True(audio.getSpeakerID("Realtek", ref id, ref pcba));
        Assert.Equal(0, id);
        Assert.Equal(0.8f, Volume(DataFlow.Render, "Realtek Speakers").MasterVolumeLevelScalar);
        // The whole endpoint name is longer than the 31-character WaveOut product name.
        id = -1;
        Assert.True(audio.getSpeakerID(Headset, ref id, ref fg, 25));
        Assert.Equal(1, id);
        Assert.Equal(0.25f, Volume(DataFlow.Render, Headset).MasterVolumeLevelScalar);

        Assert.True(audio.getMicID("Headset Microphone", ref id, ref pcba));
        Assert.Equal(1, id);
        Assert.Equal(0.6f, Volume(DataFlow.Capture, "Headset Microphone (Wireless Headset)").MasterVolumeLevelScalar);
        Assert.True(audio.getMicID("Realtek", ref id, ref fg));
        Assert.Equal(0, id);
        Assert.Equal(0.4f, Volume(DataFlow.Capture, "Realtek Mic").MasterVolumeLevelScalar);

        // An unmatched name returns false from every overload.
        Assert.False(audio.getSpeakerID("Nothing", ref id, 0.5f));
        Assert.False(audio.getSpeakerID("Nothing", ref id, ref pcba));
        Assert.False(audio.getSpeakerID("Nothing", ref id, ref fg, 50));
        Assert.False(audio.getMicID("Nothing", ref id, ref pcba));
        Assert.False(audio.getMicID("Nothing", ref id, ref fg));

        // The expected default is the first entry of STUB_AUDIO_RENDER.
        string name = null;
        Assert.True(audio.getSystemDefaultSpeaker(ref name));
        Assert.Equal("Realtek Speakers", name);
    }

    [Fact]
    public void PlayAudioPlaysTheWavLoopedUntilStopAudio()
    {
        // 800 samples at 8000 Hz last 0.1 s, so 700 ms of play must loop; more than two passes are
        // required.
        WaveFormat format = new WaveFormat(8000, 16, 1);
        short[] src = Ramp(800);
        AudioConnon audio = new AudioConnon();

        audio.PlayAudio(MakeWav("in.wav", format, src), 0);
        Thread.Sleep(700);
        audio.StopAudio();

        WaveFormat f;
        float[] s = ReadAll(played, out f);
        Assert.Equal(format, f);
        Assert.True(s.Length > 2 * src.Length, "played " + s.Length);
        // Each played sample must equal source sample i mod 800, so every loop restarts at sample
        // 0 with nothing between passes.
        for (int i = 0; i < s.Length; i++)
            Assert.Equal(src[i % src.Length] / 32768f, s[i]);
    }

    [Fact]
    public void PlayMp3AndToneGiveTheirSine()
    {
        // One second of 440 Hz at about 0.37 of full scale, well above the 0.05 band Frequency
        // uses.
        short[] sine = new short[22050];
        for (int i = 0; i < sine.Length; i++)
            sine[i] = (short)(12000 * Math.Sin(2 * Math.PI * 440 * i / 22050));
        string wav = MakeWav("sine.wav", new WaveFormat(22050, 16, 1), sine), mp3 = Path.Combine(dir, "sine.mp3");
        // The lame encoder must be on PATH; waiting for it to exit makes sure the MP3 is complete
        // before playback.
        using (Process lame = Process.Start(new ProcessStartInfo("lame", "--quiet \"" + wav + "\" \"" + mp3 + "\"") { UseShellExecute = false }))
            lame.WaitForExit();
        AudioConnon audio = new AudioConnon();
        WaveFormat f;

        audio.PlayMp3(mp3, 0);
        Thread.Sleep(800);
        audio.StopAudio();
        float[] s = ReadAll(played, out f);
        Assert.Equal(22050, f.SampleRate);
        Assert.True(s.Length > 4000, "played " + s.Length);
        Assert.InRange(Frequency(s, f), 420, 460);

        // With a null file, the played output is checked against the Frequency set just before the
        // call.
        audio.Frequency = 1000;
        audio.PlayAudio(null, 1, (AUDIOTYPE)2);
        Thread.Sleep(500);
        audio.StopAudio();
        s = ReadAll(played, out f);
        Assert.True(s.Length > 4000, "played " + s.Length);
        Assert.InRange(Frequency(s, f), 980, 1020);
    }

    [Fact]
    public void RecordAudioRecordsTheInputIntoRecordWavForRecTime()
    {
        short[] src = Ramp(3 * 22000);
        // This WaveFormat constructor gives 16-bit PCM, mono at 22000 Hz; three seconds is more
        // than a one-second REC_TIME records.
        Environment.SetEnvironmentVariable("STUB_AUDIO_IN", MakeWav("mic.wav", new WaveFormat(22000, 1), src));
        AudioConnon audio = new AudioConnon();
        FGTestValue fg = new FGTestValue("fg.dat", 15, 7725) { REC_TIME = 1 };
        PCBATestValue pcba = new PCBATestValue { REC_TIME = 1 };

        // Both overloads write the same record.wav, so each pass reads back its own recording.
        foreach (Action record in new Action[] { () => audio.RecordAudio(0, ref fg), () => audio.RecordAudio(1, ref pcba) })
        {
            record();
            WaveFormat f;
            float[] s = ReadAll(Path.Combine(dir, "record.wav"), out f);
            Assert.Equal(new WaveFormat(22000, 1), f);
            // The loop runs while the whole seconds passed are <= REC_TIME.
            Assert.InRange(s.Length, 2 * 22000 - 2200, 2 * 22000 + 4400);
            // The recording must start at the first input sample, with nothing dropped or
            // inserted.
            for (int i = 0; i < s.Length; i++)
                Assert.Equal(src[i] / 32768f, s[i]);
        }
    }

    [Fact]
    public void FgSettingsSurviveSaveAndReadAndAMissingFileKeepsDefaults()
    {
        // fg.dat does not exist yet in the fresh folder, so ReadValue returns false and the
        // defaults stay.
        FGTestValue fg = new FGTestValue("fg.dat", 15, 7725);
        Assert.False(fg.ReadValue());
        Assert.Equal(50, fg.SPK_Vol);
        Assert.Equal("Realtek Speakers", fg.SYSTEM_AUDIO_Device);

        fg.SN_Length = 12; fg.ITEver = 8000; fg.MIC_Vol = 70; fg.REC_TIME = 3;
        fg.SYSTEM_AUDIO_Device = Headset; fg.BLE_Version = "0200"; fg.Battery_level = 3.7f;
        fg.COMPort = "COM7"; fg.Force_Min = 450; fg.Force_LineName = "DT_P09";
        fg.SaveSetting();

        FGTestValue back = new FGTestValue("fg.dat", 15, 7725);
        Assert.True(back.ReadValue());
        // Boxed values are equal only when their types match, so this also checks that SN_Length,
        // MIC_Vol and REC_TIME are bytes and Battery_level is a float.
        Assert.Equal(new object[] { (byte)12, 8000, (byte)70, (byte)3, Headset, "0200", 3.7f, "COM7", 450, "DT_P09" },
            new object[] { back.SN_Length, back.ITEver, back.MIC_Vol, back.REC_TIME, back.SYSTEM_AUDIO_Device, back.BLE_Version,
                back.Battery_level, back.COMPort, back.Force_Min, back.Force_LineName });
    }

    [Fact]
    public void LoopStreamFillsEveryReadByRewindingAndStopsOnEmptyOrNoLooping()
    {
        // Six bytes are three 16-bit mono samples.
        byte[] data = { 1, 2, 3, 4, 5, 6 };
        WaveFormat format = new WaveFormat(8000, 16, 1);
        AudioConnon.LoopStream loop = new AudioConnon.LoopStream(new RawSourceWaveStream(new MemoryStream(data), format));
        byte[] buffer = new byte[10];

        // Looping is on by default: the 10-byte read takes all 6 bytes, rewinds and takes 4 more.
        Assert.Equal(10, loop.Read(buffer, 0, 10));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 1, 2, 3, 4 }, buffer);
        loop.EnableLooping = false;
        // With looping off, only the 2 bytes left after position 4 come back.
        Assert.Equal(2, loop.Read(buffer, 0, 10));
        // An empty source reads 0 even with looping on.
        Assert.Equal(0, new AudioConnon.LoopStream(new RawSourceWaveStream(new MemoryStream(), format)).Read(buffer, 0, 10));
    }
}
