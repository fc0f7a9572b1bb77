// Stand-in for the NI DAQmx .NET library (NationalInstruments.DAQmx) and the DAQ card behind it.
// One simulated card "Dev1": eight analog inputs (ai0..ai7), two analog outputs (ao0, ao1) and
// three digital ports (port0..port2), only the members the library calls.
// An analog input reads the volts in STUB_DAQ_AI (comma-separated, one per channel from ai0; the
// last value serves the channels after it; default "1.0"). A value written to a digital output
// port reads back on the digital input port of the same name. A write outside an analog output
// channel's range raises DaqException, as the card does.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.DAQmx
{
    public enum PhysicalChannelTypes { AI, AO, DIPort, DOPort }

    public enum PhysicalChannelAccess { External }

    public enum AITerminalConfiguration { Rse, Differential }

    public enum AIVoltageUnits { Volts }

    public enum AOVoltageUnits { Volts }

    public enum ChannelLineGrouping { OneChannelForAllLines }

    public enum TaskAction { Verify }

    public class DaqException : Exception
    {
        public DaqException(string message) : base(message)
        {
        }
    }

    public class DaqSystem
    {
        public static readonly DaqSystem Local = new DaqSystem();

        // Digital port values, kept for the life of the process like the card's latched outputs.
        internal static readonly Dictionary<string, byte> Ports = new Dictionary<string, byte>();

        public string[] GetPhysicalChannels(PhysicalChannelTypes types, PhysicalChannelAccess access)
        {
            switch (types)
            {
                case PhysicalChannelTypes.AI:
                    return Names("ai", 8);
                case PhysicalChannelTypes.AO:
                    return Names("ao", 2);
                default:
                    return Names("port", 3);
            }
        }

        private static string[] Names(string kind, int count)
        {
            string[] names = new string[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = "Dev1/" + kind + i;
            }
            return names;
        }
    }

    internal class Channel
    {
        public string PhysicalName;
        public double Min;
        public double Max;
    }

    public class ChannelCollection
    {
        internal readonly List<Channel> Items = new List<Channel>();
        internal PhysicalChannelTypes Kind;

        private void Add(string physicalName, double min, double max)
        {
            if (Array.IndexOf(DaqSystem.Local.GetPhysicalChannels(Kind, PhysicalChannelAccess.External), physicalName) < 0)
            {
                throw new DaqException("Physical channel does not exist: " + physicalName);
            }
            Items.Add(new Channel { PhysicalName = physicalName, Min = min, Max = max });
        }

        /// <summary>
        /// Both overloads ignore nameToAssignChannel, the terminal configuration and the units, and
        /// keep only the physical name and the range.
        /// </summary>
        public void CreateVoltageChannel(string physicalChannelName, string nameToAssignChannel,
            AITerminalConfiguration terminalConfiguration, double minimumValue, double maximumValue, AIVoltageUnits units)
        {
            Add(physicalChannelName, minimumValue, maximumValue);
        }

        public void CreateVoltageChannel(string physicalChannelName, string nameToAssignChannel,
            double minimumValue, double maximumValue, AOVoltageUnits units)
        {
            Add(physicalChannelName, minimumValue, maximumValue);
        }

        public void CreateChannel(string lines, string nameToAssignChannel, ChannelLineGrouping grouping)
        {
            Add(lines, 0, 255);
        }
    }

    public class DaqStream
    {
        internal Task Task;
    }

    public class Task : IDisposable
    {
        public ChannelCollection AIChannels = new ChannelCollection { Kind = PhysicalChannelTypes.AI };
        public ChannelCollection AOChannels = new ChannelCollection { Kind = PhysicalChannelTypes.AO };
        public ChannelCollection DIChannels = new ChannelCollection { Kind = PhysicalChannelTypes.DIPort };
        public ChannelCollection DOChannels = new ChannelCollection { Kind = PhysicalChannelTypes.DOPort };
        public DaqStream Stream;

        public Task()
        {
            Stream = new DaqStream { Task = this };
        }

        /// <summary>
        /// Verify does nothing in this stub, whereas DAQmx checks the task's configuration and
        /// throws DaqException when it is invalid.
        /// </summary>
        public void Control(TaskAction action)
        {
        }

        /// <summary>
        /// Dispose frees nothing here, whereas DAQmx releases the task and the resources it
        /// reserved.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AnalogMultiChannelReader
    {
        private readonly DaqStream stream;

        public AnalogMultiChannelReader(DaqStream stream)
        {
            this.stream = stream;
        }

        public double[] ReadSingleSample()
        {
            string[] volts = (Environment.GetEnvironmentVariable("STUB_DAQ_AI") ?? "1.0").Split(',');
            List<Channel> channels = stream.Task.AIChannels.Items;
            double[] data = new double[channels.Count];
            for (int i = 0; i < data.Length; i++)
            {
                int n = int.Parse(channels[i].PhysicalName.Substring("Dev1/ai".Length));
                data[i] = double.Parse(volts[Math.Min(n, volts.Length - 1)], CultureInfo.InvariantCulture);
            }
            return data;
        }
    }

    public class AnalogMultiChannelWriter
    {
        private readonly DaqStream stream;

        public AnalogMultiChannelWriter(DaqStream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Nothing is put out and autoStart is ignored here; only the range check against each
        /// channel's Min and Max is done.
        /// </summary>
        public void WriteSingleSample(bool autoStart, double[] data)
        {
            List<Channel> channels = stream.Task.AOChannels.Items;
            for (int i = 0; i < channels.Count; i++)
            {
                if (data[i] < channels[i].Min || data[i] > channels[i].Max)
                {
                    throw new DaqException("Requested value is not a supported value for this property.");
                }
            }
        }
    }

    public class DigitalSingleChannelReader
    {
        private readonly DaqStream stream;

        public DigitalSingleChannelReader(DaqStream stream)
        {
            this.stream = stream;
        }

        public byte ReadSingleSamplePortByte()
        {
            byte value;
            DaqSystem.Ports.TryGetValue(stream.Task.DIChannels.Items[0].PhysicalName, out value);
            return value;
        }
    }

    public class DigitalSingleChannelWriter
    {
        private readonly DaqStream stream;

        public DigitalSingleChannelWriter(DaqStream stream)
        {
            this.stream = stream;
        }

        public void WriteSingleSamplePort(bool autoStart, byte value)
        {
            DaqSystem.Ports[stream.Task.DOChannels.Items[0].PhysicalName] = value;
        }
    }
}
