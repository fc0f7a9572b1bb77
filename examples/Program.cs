using System;
using LAM2Common;
using RenneVel;

namespace Example
{
    /// <summary>
    /// One pass of a station: settings, the LAM2 board's identity, the wireless receiver's battery,
    /// and the result written to a test log.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            LAM2TestValue settings = new LAM2TestValue();
            Console.WriteLine("Settings " + settings.FileName + " loaded: " + settings.ReadValue());

            EquCheck equCheck = new EquCheck();
            Console.WriteLine("Launch_avserver: " + equCheck.Launch_avserver());
            LAM2 lam2 = new LAM2();
            Console.WriteLine("LAM2 connected: " + lam2.Connected + ", model name: " + lam2.x890AModelName
                + ", serial number: " + lam2.x890ASerialNumber);

            // The receiver's USB serial: the second unit the hostapi_vmi stand-in lists.
            uint receiver = 1002;
            AVRTools avrTools = new AVRTools();
            ERRCODE found = avrTools.DeviceFind(receiver, 2);
            Console.WriteLine("DeviceFind(" + receiver + "): " + found);
            float voltage = 0;
            ERRCODE battery = avrTools.GetBatteryVoltage(receiver, ref voltage);
            Console.WriteLine("GetBatteryVoltage: " + battery + ", " + voltage + " V");

            SaveResult result = new SaveResult();
            result.Item = "Receiver battery";
            result.Content = "Battery: " + voltage + " V";
            result.FilePath = "example_log.txt";
            result.Error_Code = battery;
            Console.WriteLine("WriteLogfile(" + result.FilePath + "): " + result.WriteLogfile());

            Console.WriteLine("Close_AVServer: " + equCheck.Close_AVServer());
        }
    }
}
