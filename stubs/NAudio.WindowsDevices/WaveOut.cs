// Stand-in for NAudio's WaveOut (winmm waveOut*): plays its provider in real time into the WAV
// file named by STUB_AUDIO_OUT (default stub_audio_out.wav in the temp folder) until stopped.
using System;
using System.IO;
using System.Threading;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public class WaveOutCapabilities
    {
        public string ProductName { get; internal set; }
    }

    public class WaveOut : IDisposable
    {
        private IWaveProvider provider;
        private WaveFileWriter writer;
        private Thread thread;
        private readonly ManualResetEvent stopping = new ManualResetEvent(false);

        public WaveOut()
        {
            DeviceNumber = -1;
        }

        public static int DeviceCount
        {
            get { return SoundCard.Render.Length; }
        }

        public static WaveOutCapabilities GetCapabilities(int devNumber)
        {
            return new WaveOutCapabilities { ProductName = SoundCard.ProductName(SoundCard.Render, devNumber) };
        }

        public int DeviceNumber { get; set; }

        public void Init(IWaveProvider waveProvider)
        {
            provider = waveProvider;
        }

        /// <summary>
        /// Does what NAudio.Core's Init(ISampleProvider) extension does for an IWavePlayer.
        /// </summary>
        public void Init(ISampleProvider sampleProvider)
        {
            Init(new SampleToWaveProvider(sampleProvider));
        }

        /// <summary>
        /// Starts a new file after Init or Stop; after Pause it carries on with the same file.
        /// </summary>
        public void Play()
        {
            if (thread != null && thread.IsAlive)
                return;
            lock (stopping)
            {
                if (writer == null)
                {
                    string name = Environment.GetEnvironmentVariable("STUB_AUDIO_OUT")
                        ?? Path.Combine(Path.GetTempPath(), "stub_audio_out.wav");
                    writer = new WaveFileWriter(name, provider.WaveFormat);
                }
            }
            stopping.Reset();
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void Pause()
        {
            if (thread != null)
            {
                stopping.Set();
                thread.Join();
                thread = null;
            }
        }

        public void Stop()
        {
            Pause();
            Close();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Hands 50 ms of the provider to the file every 50 ms; playback ends by itself when the
        /// provider has no more.
        /// </summary>
        private void Run()
        {
            WaveFormat format = provider.WaveFormat;
            byte[] buffer = new byte[Math.Max(1, format.AverageBytesPerSecond / 20 / format.BlockAlign) * format.BlockAlign];
            do
            {
                int read = provider.Read(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    Close();
                    return;
                }
                lock (stopping)
                {
                    writer.Write(buffer, 0, read);
                    writer.Flush();
                }
            } while (!stopping.WaitOne(50));
        }

        private void Close()
        {
            lock (stopping)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }
    }
}
