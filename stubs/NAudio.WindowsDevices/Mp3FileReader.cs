// Stand-in for NAudio's Mp3FileReader and WaveFormatConversionStream (which decode through the
// Windows ACM codecs): MP3 is decoded with NLayer into 16-bit PCM.
using System;
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : WaveStream
    {
        private MpegFile mpeg;
        private readonly WaveFormat format;
        private float[] samples = new float[0];

        public Mp3FileReader(string mp3FileName)
        {
            mpeg = new MpegFile(mp3FileName);
            format = new WaveFormat(mpeg.SampleRate, 16, mpeg.Channels);
        }

        public override WaveFormat WaveFormat
        {
            get { return format; }
        }

        // NLayer counts in 4-byte float samples, this stream in 2-byte ones.
        public override long Length
        {
            get { return mpeg.Length / 2; }
        }

        public override long Position
        {
            get { return mpeg.Position / 2; }
            set { mpeg.Position = value * 2; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int wanted = count / format.BlockAlign * format.Channels;
            if (samples.Length < wanted)
                samples = new float[wanted];
            int read = mpeg.ReadSamples(samples, 0, wanted);
            for (int i = 0; i < read; i++)
            {
                short sample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, samples[i] * 32768f));
                buffer[offset + 2 * i] = (byte)sample;
                buffer[offset + 2 * i + 1] = (byte)(sample >> 8);
            }
            return read * 2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && mpeg != null)
            {
                mpeg.Dispose();
                mpeg = null;
            }
            base.Dispose(disposing);
        }
    }

    public class WaveFormatConversionStream
    {
        /// <summary>
        /// A PCM stream is already what is asked for and comes back as it is; no other encoding
        /// is converted here.
        /// </summary>
        public static WaveStream CreatePcmStream(WaveStream sourceStream)
        {
            if (sourceStream.WaveFormat.Encoding != WaveFormatEncoding.Pcm)
                throw new ArgumentException("Only PCM and MP3 are decoded by the stand-in", "sourceStream");
            return sourceStream;
        }
    }
}
