/*
 * Drives test audio through NAudio: it finds output and capture devices by name and sets their
 * endpoint volume, plays a looping WAV or MP3 file or a sine tone, and records a mono WAV file.
 * The getSpeakerID and getMicID overloads first match a Core Audio endpoint by friendly name to
 * unmute it and set its volume. They then return the index of a WinMM WaveOut or WaveIn device
 * whose product name matches, and PlayAudio and RecordAudio take that index as their device
 * number. PlayAudio keeps the output device and readers in fields that StopAudio releases.
 * RecordAudio blocks for the test's recording time while the DataAvailable handler writes to
 * record.wav and the RecordingStopped handler frees the device and writer.
 */
using System;
using NAudio.Wave;
using System.IO;


namespace RenneVel
{
    /// <summary>
    /// The fields below are shared between the start methods, the two recording event handlers and
    /// StopAudio, so one instance handles one playback and one recording at a time.
    /// </summary>
    public class AudioConnon
    {
        private WaveOut AudioOut;
        private WaveIn AudioIn;
        /// <summary>
        /// Wraps the current reader so that playback starts again from the beginning when the file
        /// ends.
        /// </summary>
        LoopStream audioloop;
        private WaveFileReader audioreader;
        /// <summary>
        /// Open only from the start of RecordAudio until AudioIn_RecordingStopped closes it;
        /// DataAvailable checks it for null.
        /// </summary>
        private WaveFileWriter audiowriter;
        private Mp3FileReader mp3reader;
        private BlockAlignReductionStream MP3Stream;

        /// <summary>
        /// Tone frequency in hertz, read only when PlayAudio gets a type other than WAV or MP3; it
        /// stays 0 until a caller sets it.
        /// </summary>
        public int Frequency;

        public AudioConnon()
        {
            AudioOut = null;
            AudioIn = null;
            MP3Stream = null;
            mp3reader = null;
        }

        /// <summary>
        /// Unmutes each active render endpoint whose friendly name contains speaker_name and sets
        /// its volume (vol is a 0 to 1 scalar). It then returns true with AudiodeviceID set to the
        /// first WaveOut device whose product name contains speaker_name. If none is found, the
        /// search moves on to the next endpoint and AudiodeviceID is left at WaveOut.DeviceCount.
        /// </summary>
        public bool getSpeakerID(string speaker_name, ref int AudiodeviceID, float vol)
        {
            NAudio.CoreAudioApi.MMDeviceEnumerator mmde = new NAudio.CoreAudioApi.MMDeviceEnumerator();

            foreach (NAudio.CoreAudioApi.MMDevice mmd in mmde.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active))
            {
                // A case-sensitive substring match, so "Speakers" matches "Speakers (USB Audio)".
                if (mmd.FriendlyName.IndexOf(speaker_name) != -1)
                {
                    mmd.AudioEndpointVolume.Mute = false;
                    mmd.AudioEndpointVolume.MasterVolumeLevelScalar = vol;
                     
                    // The ref parameter doubles as the loop counter, so the caller receives the
                    // index at which the match was found.
                    for (AudiodeviceID = 0; AudiodeviceID < WaveOut.DeviceCount; AudiodeviceID++)
                    {
                        WaveOutCapabilities WOCap = WaveOut.GetCapabilities(AudiodeviceID);
                        if (WOCap.ProductName.IndexOf(speaker_name) != -1)
                        {   
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool getSpeakerID(string speaker_name, ref int AudiodeviceID, ref PCBATestValue testValue)
        {
            NAudio.CoreAudioApi.MMDeviceEnumerator mmde = new NAudio.CoreAudioApi.MMDeviceEnumerator();

            foreach (NAudio.CoreAudioApi.MMDevice mmd in mmde.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active))
            {
                if (mmd.FriendlyName.IndexOf(speaker_name) != -1)
                {
                    mmd.AudioEndpointVolume.Mute = false;
                    // SPK_Vol is a percentage: 75 becomes a scalar of 0.75.
                    mmd.AudioEndpointVolume.MasterVolumeLevelScalar = testValue.SPK_Vol / 100.00f;

                    for (AudiodeviceID = 0; AudiodeviceID < WaveOut.DeviceCount; AudiodeviceID++)
                    {
                        WaveOutCapabilities WOCap = WaveOut.GetCapabilities(AudiodeviceID);
                        if (WOCap.ProductName.IndexOf(speaker_name) != -1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool getSystemDefaultSpeaker(ref string SPK_NAME)
        {
            NAudio.CoreAudioApi.MMDeviceEnumerator mmde = new NAudio.CoreAudioApi.MMDeviceEnumerator();

            // Takes the default output for the Multimedia role, not an output found by name.
            NAudio.CoreAudioApi.MMDevice mmd = mmde.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);

            if (mmd != null)
            {
                SPK_NAME = mmd.FriendlyName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the volume from vol as a percentage and matches product names in both directions.
        /// </summary>
        public bool getSpeakerID(string speaker_name, ref int AudiodeviceID, ref FGTestValue testValue, byte vol)
        {
            NAudio.CoreAudioApi.MMDeviceEnumerator mmde = new NAudio.CoreAudioApi.MMDeviceEnumerator();

            foreach (NAudio.CoreAudioApi.MMDevice mmd in mmde.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active))
            {
                if (mmd.FriendlyName.IndexOf(speaker_name) != -1)
                {
                    mmd.AudioEndpointVolume.Mute = false;
                    mmd.AudioEndpointVolume.MasterVolumeLevelScalar = vol / 100.00f;

                    for (AudiodeviceID = 0; AudiodeviceID < WaveOut.DeviceCount; AudiodeviceID++)
                    {
                        WaveOutCapabilities WOCap = WaveOut.GetCapabilities(AudiodeviceID);
                        // When speaker_name is the longer string, it matches if the product name
                        // appears inside it. For example, speaker_name "Speakers (USB Audio
                        // Device)" matches the product name "Speakers (USB Audio". Otherwise the
                        // product name must contain speaker_name.
                        if (speaker_name.Length > WOCap.ProductName.Length)
                        {
                            if (speaker_name.IndexOf(WOCap.ProductName) == -1)
                                continue;
                            return true;
                        }
                        else 
                        {
                            if (WOCap.ProductName.IndexOf(speaker_name) != -1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same search as getSpeakerID, but over capture endpoints and WaveIn devices, with MIC_Vol
        /// read as a percentage.
        /// </summary>
        public bool getMicID(string MIC_name, ref int MicdeviceID, ref PCBATestValue testValue)
        {
            NAudio.CoreAudioApi.MMDeviceEnumerator mmde = new NAudio.CoreAudioApi.MMDeviceEnumerator();

            foreach (NAudio.CoreAudioApi.MMDevice mmd in mmde.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.Active))
            {
                if (mmd.FriendlyName.IndexOf(MIC_name) != -1)
                {
                    mmd.AudioEndpointVolume.Mute = false;
                    mmd.AudioEndpointVolume.MasterVolumeLevelScalar = testValue.MIC_Vol / 100.00f;

                    for (MicdeviceID = 0; MicdeviceID < WaveIn.DeviceCount; MicdeviceID++)
                    {
                        WaveInCapabilities WIMCap = WaveIn.GetCapabilities(MicdeviceID);
                        if (WIMCap.ProductName.IndexOf(MIC_name) != -1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same as the PCBATestValue overload, taking MIC_Vol from FGTestValue.
        /// </summary>
        public bool getMicID(string MIC_name, ref int MicdeviceID, ref FGTestValue testValue)
        {
            NAudio.CoreAudioApi.MMDeviceEnumerator mmde = new NAudio.CoreAudioApi.MMDeviceEnumerator();

            foreach (NAudio.CoreAudioApi.MMDevice mmd in mmde.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.Active))
            {
                if (mmd.FriendlyName.IndexOf(MIC_name) != -1)
                {
                    mmd.AudioEndpointVolume.Mute = false;
                    mmd.AudioEndpointVolume.MasterVolumeLevelScalar = testValue.MIC_Vol / 100.00f;
                  
                    for (MicdeviceID = 0; MicdeviceID < WaveIn.DeviceCount; MicdeviceID++)
                    {
                        WaveInCapabilities WIMCap = WaveIn.GetCapabilities(MicdeviceID);
                        if (WIMCap.ProductName.IndexOf(MIC_name) != -1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public void PlayMp3(string s, int dev)
        {
            PlayAudio(s, dev, AUDIOTYPE.AUDIO_MP3);
        }

        public void PlayAudio(string s, int dev)
        {
            PlayAudio(s, dev, AUDIOTYPE.AUDIO_WAV);
        }

        /// <summary>
        /// Opens a new WaveOut on device dev and starts it without waiting. WAV and MP3 files loop
        /// through LoopStream; any other type plays a sine tone at Frequency. Sound continues until
        /// StopAudio is called.
        /// </summary>
        public void PlayAudio(string s, int dev, AUDIOTYPE type)
        {
            AudioOut = new WaveOut();
            AudioOut.DeviceNumber = dev;

            if (type == AUDIOTYPE.AUDIO_WAV)
            {
                audioreader = new WaveFileReader(s);
                audioloop = new LoopStream(audioreader);
                AudioOut.Init(audioloop);
            }
            else if(type == AUDIOTYPE.AUDIO_MP3)
            {
                mp3reader = new Mp3FileReader(s);

                WaveStream pcmStream = WaveFormatConversionStream.CreatePcmStream(mp3reader);
                MP3Stream = new BlockAlignReductionStream(pcmStream);

                audioloop = new LoopStream(mp3reader);
                AudioOut.Init(audioloop);
            }
            else
            {
                // The generator never runs out of samples, so the tone plays until StopAudio.
                var sg = new NAudio.Wave.SampleProviders.SignalGenerator();
                sg.Type = NAudio.Wave.SampleProviders.SignalGeneratorType.Sin;
                sg.Frequency = Frequency;   // 頻率
                AudioOut.Init(sg);
            }

            AudioOut.Play();
        }

        /// <summary>
        /// Stops and disposes the output device before closing the readers it pulls from, then
        /// nulls each field so a second call does nothing.
        /// </summary>
        public void StopAudio()
        {
            if (AudioOut != null)
			{
				AudioOut.Pause();
				AudioOut.Stop();
                AudioOut.Dispose();
                AudioOut = null;
            }

            if (audioreader != null)
            {
                audioreader.Close();
                audioreader.Dispose();
                audioreader = null;
            }

            if (MP3Stream != null)
            {
                MP3Stream.Close();
                MP3Stream.Dispose();
                MP3Stream = null;
            }

            if (mp3reader != null)
            {
                mp3reader.Close();
                mp3reader.Dispose();
                mp3reader = null;
            }

        }

        /// <summary>
        /// Records from WaveIn device dev into record.wav in the current directory, replacing any
        /// earlier file. It blocks the calling thread for the recording time and returns after
        /// stopping the device.
        /// </summary>
        public void RecordAudio(int dev, ref PCBATestValue testValue)
        {
            string filename = Environment.CurrentDirectory + "\\record.wav";
            if (File.Exists(filename))
                File.Delete(filename);

            // Taken before the device is opened, so setup time counts toward the recording time.
            DateTime st = DateTime.Now;

            AudioIn = new WaveIn(WaveCallbackInfo.FunctionCallback());
            // Records at 22000 Hz on one channel; the writer below uses the same format.
            AudioIn.WaveFormat = new WaveFormat(22000,1);
            AudioIn.DeviceNumber = dev;
            AudioIn.DataAvailable += AudioIn_DataAvailable;
            AudioIn.RecordingStopped += AudioIn_RecordingStopped;

            // Created before StartRecording so that the first DataAvailable block has a file to go
            // into.
            audiowriter = new WaveFileWriter(filename, AudioIn.WaveFormat);
            try
            {
                AudioIn.StartRecording();
            }
            catch
            {
                // Frees the device and closes the writer, as when a recording ends.
                AudioIn_RecordingStopped(AudioIn, null);
                throw;
            }
            TimeSpan tmpts;

            // Elapsed time is cut to whole seconds before the comparison. With REC_TIME = 3, the
            // loop keeps running through values 0 to 3 and exits only once 4 full seconds have
            // passed, checked every 50 ms.
            do
            {
                tmpts = DateTime.Now - st;
                System.Threading.Thread.Sleep(50);
            } while ((int)tmpts.TotalSeconds <= testValue.REC_TIME);

            // Stopping raises RecordingStopped, whose handler disposes AudioIn and closes the
            // file; the pause that follows gives it a moment before the method returns.
            AudioIn.StopRecording();
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Same as the PCBATestValue overload, reading REC_TIME from FGTestValue.
        /// </summary>
        public void RecordAudio(int dev, ref FGTestValue testValue)
        {
            string filename = Environment.CurrentDirectory + "\\record.wav";
            if (File.Exists(filename))
                File.Delete(filename);

            DateTime st = DateTime.Now;

            AudioIn = new WaveIn(WaveCallbackInfo.FunctionCallback());
            AudioIn.WaveFormat = new WaveFormat(22000, 1);
            AudioIn.DeviceNumber = dev;
            AudioIn.DataAvailable += AudioIn_DataAvailable;
            AudioIn.RecordingStopped += AudioIn_RecordingStopped;

            audiowriter = new WaveFileWriter(filename, AudioIn.WaveFormat);
            try
            {
                AudioIn.StartRecording();
            }
            catch
            {
                // Frees the device and closes the writer, as when a recording ends.
                AudioIn_RecordingStopped(AudioIn, null);
                throw;
            }
            TimeSpan tmpts;

            do
            {
                tmpts = DateTime.Now - st;
                System.Threading.Thread.Sleep(50);
            } while ((int)tmpts.TotalSeconds <= testValue.REC_TIME);

            AudioIn.StopRecording();
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Appends each captured block to the open writer; blocks that arrive after the writer is
        /// closed are dropped.
        /// </summary>
        private void AudioIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (audiowriter != null)
            {
                // Writes only BytesRecorded bytes, because the buffer can be larger than the data
                // captured in this block.
                audiowriter.Write(e.Buffer, 0, e.BytesRecorded);
                audiowriter.Flush();
            }
            
        }

        /// <summary>
        /// Runs both when the device reports that recording stopped and directly from the catch in
        /// RecordAudio, where e is null. It does not read e. Each field is nulled after release, so
        /// a repeated call does nothing.
        /// </summary>
        private void AudioIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            if (AudioIn != null)
            {
                AudioIn.StopRecording();
                AudioIn.Dispose();
                AudioIn = null;
            }

            if (audiowriter != null)
            {
                audiowriter.Close();
                audiowriter.Dispose();
                audiowriter = null;
            }
        }

        /// <summary>
        /// Presents a source WaveStream as an endless stream by rewinding it to the start whenever
        /// it runs out, while EnableLooping is true.
        /// </summary>
        public class LoopStream : WaveStream
        {
            private WaveStream sourceStream;

            public LoopStream(WaveStream sourceStream)
            {
                this.sourceStream = sourceStream;
                this.EnableLooping = true;
            }

            public bool EnableLooping { get; set; }

            public override WaveFormat WaveFormat
            {
                get { return sourceStream.WaveFormat; }
            }

            public override long Length
            {
                get { return sourceStream.Length; }
            }

            public override long Position
            {
                get { return sourceStream.Position; }
                set { sourceStream.Position = value; }
            }

            /// <summary>
            /// Keeps reading until count bytes are filled. For example, a request of 4000 bytes
            /// with 1500 left in the source reads those 1500, gets 0, rewinds, then reads the other
            /// 2500 from the start.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                int totalBytesRead = 0;

                while (totalBytesRead < count)
                {
                    int bytesRead = sourceStream.Read(buffer, offset + totalBytesRead, count - totalBytesRead);
                    if (bytesRead == 0)
                    {
                        // Stops when a read at position 0 returns nothing, which means the source
                        // is empty, so an empty source cannot loop forever. It also stops once
                        // looping is turned off; either way it returns fewer bytes than requested.
                        if (sourceStream.Position == 0 || !EnableLooping)
                        {
                            // something wrong with the source stream
                            break;
                        }
                        // loop
                        sourceStream.Position = 0;
                    }
                    totalBytesRead += bytesRead;
                }
                return totalBytesRead;

            }
        }

    }

}
