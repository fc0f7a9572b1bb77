/*
 * Builds a hardware fingerprint and basic details of the local Windows machine, then reports them
 * to the database in the background. The constructor joins CPU, disk and baseboard text read
 * through WMI into ComputerID. It also records the OS version, the machine name and the first
 * Ethernet MAC. Only then does it start a thread that passes these fields to
 * DBTools.SaveComputerInfo, so the thread sees finished values.
 */
using System;
using System.Data.SqlClient;
using System.Management;
using System.Threading;
using System.Net.NetworkInformation;

namespace RenneVel {
    public class ComputerInfo {
        public string ComputerID;
        public string ComputerName;
        public string ComputerMAC;
        public string OSversion;
        private Thread th;
        private string SW_Version;
        public ComputerInfo(string _SW_Version) {
            bool bFound2Mac = false;
            SW_Version = _SW_Version;
            // The three parts are joined with no separator, so a part that comes back empty simply
            // drops out of the ID.
            ComputerID = cpuId() + diskId() + baseId();
            OSversion = Environment.OSVersion.Version.ToString();
            ComputerName = Environment.MachineName.ToString();

            //get MAC Address
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces()) {
                // Only the first interface reported as Ethernet is used, and other interface types
                // are skipped; with none, the flag leaves the MAC empty.
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet) {
                    ComputerMAC = nic.GetPhysicalAddress().ToString();
                    bFound2Mac = true;
                    break;
                }
            }

            if (!bFound2Mac) {
                ComputerMAC = "";
            }

            // The save runs on its own thread so the constructor does not wait for the database;
            // the save's result and error text are discarded.
            th = new Thread(SendComputerInfo2Server);
            th.Start();

        }
        private void SendComputerInfo2Server() {
            DBTools ms = new DBTools();
            ms.SaveComputerInfo(ComputerID, ComputerName, ComputerMAC, OSversion, "Gen2E", SW_Version);
        }
        private string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue) {
            string result = "";
            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc) {
                if (mo[wmiMustBeTrue].ToString() == "True") {
                    //Only get the first one
                    if (result == "") {
                        try {
                            result = mo[wmiProperty].ToString();
                            break;
                        } catch {
                        }
                    }
                }
            }
            moc.Dispose();
            mc.Dispose();
            return result;
        }

        /// <summary>
        /// Returns the first instance whose property text can be read. A missing or null property
        /// throws inside the try, is swallowed, and the next instance is tried. An empty string
        /// means nothing was found.
        /// </summary>
        private string identifier(string wmiClass, string wmiProperty) {
            string result = "";
            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc) {
                //Only get the first one
                if (result == "") {
                    try {
                        result = mo[wmiProperty].ToString();
                        break;
                    } catch {
                    }
                }
            }
            moc.Dispose();
            mc.Dispose();
            return result;
        }
        /// <summary>
        /// Tries UniqueId, then ProcessorId, then Name, then Manufacturer. Clock speed is appended
        /// only on the Name/Manufacturer path, so Name "CPU A" with clock 3000 gives "CPU A3000".
        /// </summary>
        private string cpuId() {
            //Uses first CPU identifier available in order of preference
            //Don't get all identifiers, as very time consuming
            string retVal = identifier("Win32_Processor", "UniqueId");
            if (retVal == "") //If no UniqueID, use ProcessorID
            {
                retVal = identifier("Win32_Processor", "ProcessorId");
                if (retVal == "") //If no ProcessorId, use Name
                {
                    retVal = identifier("Win32_Processor", "Name");
                    if (retVal == "") //If no Name, use Manufacturer
                    {
                        retVal = identifier("Win32_Processor", "Manufacturer");
                    }
                    //Add clock speed for extra security
                    retVal += identifier("Win32_Processor", "MaxClockSpeed");
                }
            }
            return retVal;
        }
        /// <summary>
        /// Each call picks its own first readable drive, so with several disks the four values need
        /// not come from the same drive.
        /// </summary>
        private string diskId() {
            return identifier("Win32_DiskDrive", "Model")
                + identifier("Win32_DiskDrive", "Manufacturer")
                + identifier("Win32_DiskDrive", "Signature")
                + identifier("Win32_DiskDrive", "TotalHeads");
        }
        private string baseId() {
            return identifier("Win32_BaseBoard", "Model")
            + identifier("Win32_BaseBoard", "Manufacturer")
            + identifier("Win32_BaseBoard", "Name")
            + identifier("Win32_BaseBoard", "SerialNumber");
        }
    }
}
