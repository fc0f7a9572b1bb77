// Stand-in for WMI (System.Management), which this machine lacks: ManagementClass.GetInstances
// answers the classes and properties the library asks for from what Linux shows.
//   Win32_Processor: one instance per /proc/cpuinfo block; Name ("model name"), Manufacturer
//     ("vendor_id"), MaxClockSpeed (MHz, from cpufreq's cpuinfo_max_freq).
//   Win32_DiskDrive: one instance per /sys/block device with hardware behind it; Model and
//     Manufacturer (device/model, device/vendor).
//   Win32_BaseBoard: one instance; Manufacturer and SerialNumber (/sys/class/dmi/id board_vendor,
//     board_serial).
// Reading a property Linux does not show here throws, as WMI does for one it cannot supply.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        private Dictionary<string, Func<object>> properties;

        internal ManagementObject(Dictionary<string, Func<object>> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName](); }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        // Nothing is held open here, unlike WMI's COM objects.
        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        private string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public void Dispose()
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            if (className == "Win32_Processor")
            {
                foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Dictionary<string, string> fields = new Dictionary<string, string>();
                    foreach (string line in block.Split('\n'))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                            fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string cpufreq = "/sys/devices/system/cpu/cpu" + fields["processor"] + "/cpufreq/cpuinfo_max_freq";
                    instances.Add(new ManagementObject(new Dictionary<string, Func<object>>
                    {
                        { "Name", () => fields["model name"] },
                        { "Manufacturer", () => fields["vendor_id"] },
                        { "MaxClockSpeed", () => uint.Parse(File.ReadAllText(cpufreq).Trim()) / 1000 },
                    }));
                }
            }
            else if (className == "Win32_DiskDrive")
            {
                string[] disks = Directory.GetDirectories("/sys/block");
                Array.Sort(disks, StringComparer.Ordinal);
                foreach (string disk in disks)
                {
                    string device = disk + "/device/";
                    if (!Directory.Exists(device))
                        continue;
                    instances.Add(new ManagementObject(new Dictionary<string, Func<object>>
                    {
                        { "Model", () => File.ReadAllText(device + "model").Trim() },
                        { "Manufacturer", () => File.ReadAllText(device + "vendor").Trim() },
                    }));
                }
            }
            else if (className == "Win32_BaseBoard")
            {
                instances.Add(new ManagementObject(new Dictionary<string, Func<object>>
                {
                    { "Manufacturer", () => File.ReadAllText("/sys/class/dmi/id/board_vendor").Trim() },
                    { "SerialNumber", () => File.ReadAllText("/sys/class/dmi/id/board_serial").Trim() },
                }));
            }
            return new ManagementObjectCollection(instances);
        }
    }
}
