// Stand-in for NAudio's WaveIn (winmm waveIn*): delivers in real time, through DataAvailable
// every 100 ms, the samples of the WAV file named by STUB_AUDIO_IN (silence when it is not set,
// and after its end), converted to the WaveFormat asked for.
using System;
using System.Threading;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public class WaveInCapabilities
    {
        public string ProductName { get; internal set; }
    }

    /// <summary>
    /// How winmm reports back; the stand-in always raises its events on its own thread.
    /// </summary>
    public class WaveCallbackInfo
    {
        public static WaveCallbackInfo FunctionCallback()
        {
            return new WaveCallbackInfo();
        }
    }

    public class WaveIn : IWaveIn
    {
        private volatile Thread thread;
        private WaveFileReader reader;
        private readonly ManualResetEvent stopping = new ManualResetEvent(false);

        /// <summary>
        /// callbackInfo is not used here.
        /// </summary>
        public WaveIn(WaveCallbackInfo callbackInfo)
        {
            WaveFormat = new WaveFormat(8000, 16, 1);
        }

        public static int DeviceCount
        {
            get { return SoundCard.Capture.Length; }
        }

        public static WaveInCapabilities GetCapabilities(int devNumber)
        {
            return new WaveInCapabilities { ProductName = SoundCard.ProductName(SoundCard.Capture, devNumber) };
        }

        /// <summary>
        /// DeviceNumber is stored but not read when recording starts, unlike NAudio, which opens
        /// the capture device of that number.
        /// </summary>
        public int DeviceNumber { get; set; }

        public WaveFormat WaveFormat { get; set; }

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public void StartRecording()
        {
            // A second call while recording returns quietly in this stub, whereas NAudio's WaveIn
            // throws InvalidOperationException.
            if (thread != null)
                return;
            IWaveProvider input = null;
            string name = Environment.GetEnvironmentVariable("STUB_AUDIO_IN");
            if (!string.IsNullOrEmpty(name))
            {
                reader = new WaveFileReader(name);
                input = reader;
                if (!reader.WaveFormat.Equals(WaveFormat))
                {
                    ISampleProvider samples = reader.ToSampleProvider();
                    if (samples.WaveFormat.Channels == 2 && WaveFormat.Channels == 1)
                        samples = new StereoToMonoSampleProvider(samples);
                    else if (samples.WaveFormat.Channels == 1 && WaveFormat.Channels == 2)
                        samples = new MonoToStereoSampleProvider(samples);
                    if (samples.WaveFormat.SampleRate != WaveFormat.SampleRate)
                        samples = new WdlResamplingSampleProvider(samples, WaveFormat.SampleRate);
                    input = new SampleToWaveProvider16(samples);
                }
            }
            DateTime start = DateTime.Now;
            stopping.Reset();
            thread = new Thread(() => Run(input, start)) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// RecordingStopped has been raised when this returns, unless it is called from a
        /// DataAvailable or RecordingStopped handler.
        /// </summary>
        public void StopRecording()
        {
            Thread running = thread;
            if (running == null)
                return;
            stopping.Set();
            if (running != Thread.CurrentThread)
                running.Join();
        }

        public void Dispose()
        {
            StopRecording();
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }

        private void Run(IWaveProvider input, DateTime start)
        {
            long delivered = 0;
            while (!stopping.WaitOne(100))
            {
                long due = (long)((DateTime.Now - start).TotalSeconds * WaveFormat.AverageBytesPerSecond);
                due -= due % WaveFormat.BlockAlign;
                byte[] buffer = new byte[due - delivered];
                int got = 0, read = 1;
                while (input != null && got < buffer.Length && read > 0)
                {
                    read = input.Read(buffer, got, buffer.Length - got);
                    got += read;
                }
                delivered = due;
                if (DataAvailable != null)
                    DataAvailable(this, new WaveInEventArgs(buffer, buffer.Length));
            }
            thread = null;
            if (RecordingStopped != null)
                RecordingStopped(this, new StoppedEventArgs());
        }
    }
}
