// Stand-in for the sound card behind NAudio's Windows device layer (winmm and Core Audio).
// Its endpoints are named in STUB_AUDIO_RENDER and STUB_AUDIO_CAPTURE (several split by ';');
// the WaveOut and WaveIn devices are the same endpoints in the same order.
using System;

namespace NAudio.Wave
{
    internal static class SoundCard
    {
        public static string[] Render
        {
            get { return Names("STUB_AUDIO_RENDER", "Speakers (Stub Audio Device)"); }
        }

        public static string[] Capture
        {
            get { return Names("STUB_AUDIO_CAPTURE", "Microphone (Stub Audio Device)"); }
        }

        /// <summary>
        /// winmm gives a product name of at most 31 characters.
        /// </summary>
        public static string ProductName(string[] names, int devNumber)
        {
            if (devNumber < 0 || devNumber >= names.Length)
                throw new MmException(MmResult.BadDeviceId, "GetCapabilities");
            string name = names[devNumber];
            return name.Length > 31 ? name.Substring(0, 31) : name;
        }

        private static string[] Names(string variable, string value)
        {
            string set = Environment.GetEnvironmentVariable(variable);
            return (set ?? value).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
