// Stand-in for NAudio.CoreAudioApi (Windows Core Audio over COM): the endpoints of the stand-in
// sound card, each keeping the mute and volume set on it for the life of the process.
using System.Collections.Generic;
using NAudio.Wave;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render,
        Capture,
        All
    }

    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = 15
    }

    public enum Role
    {
        Console,
        Multimedia,
        Communications
    }

    public class MMDeviceEnumerator
    {
        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState dwStateMask)
        {
            List<MMDevice> devices = new List<MMDevice>();
            if (dataFlow != DataFlow.Capture && (dwStateMask & DeviceState.Active) != 0)
                foreach (string name in SoundCard.Render)
                    devices.Add(new MMDevice(name, "render:" + name));
            if (dataFlow != DataFlow.Render && (dwStateMask & DeviceState.Active) != 0)
                foreach (string name in SoundCard.Capture)
                    devices.Add(new MMDevice(name, "capture:" + name));
            return devices;
        }

        /// <summary>
        /// The first endpoint of the flow is the default for every role; null when there is none.
        /// </summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            foreach (MMDevice device in EnumerateAudioEndPoints(dataFlow, DeviceState.Active))
                return device;
            return null;
        }
    }

    public class MMDevice
    {
        internal MMDevice(string friendlyName, string id)
        {
            FriendlyName = friendlyName;
            AudioEndpointVolume = new AudioEndpointVolume(id);
        }

        public string FriendlyName { get; private set; }

        public AudioEndpointVolume AudioEndpointVolume { get; private set; }
    }

    public class AudioEndpointVolume
    {
        private static readonly Dictionary<string, bool> mutes = new Dictionary<string, bool>();
        private static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
        private readonly string id;

        internal AudioEndpointVolume(string id)
        {
            this.id = id;
        }

        public bool Mute
        {
            get { lock (mutes) { bool mute; return mutes.TryGetValue(id, out mute) && mute; } }
            set { lock (mutes) { mutes[id] = value; } }
        }

        /// <summary>
        /// 0.0 to 1.0; an endpoint not yet set is at full volume.
        /// </summary>
        public float MasterVolumeLevelScalar
        {
            get { lock (volumes) { float volume; return volumes.TryGetValue(id, out volume) ? volume : 1.0f; } }
            set { lock (volumes) { volumes[id] = value; } }
        }
    }
}
