/*
 * Holds station settings (lengths, audio levels and record time, expected firmware version
 * strings, battery level, COM port and force limits) and persists them as a binary file named by
 * FileName in the current directory. The constructors fill defaults through _TestValue, which also
 * asks AudioConnon for the system default speaker name. ReadValue overwrites the fields from disk
 * when the file exists, and SaveSetting writes them back. Both methods must visit the same fields
 * in the same order with the same types, because the file carries no field tags or version marker.
 */
using System;
using System.Windows.Forms;

namespace RenneVel
{
    public class FGTestValue
    {
        public byte SN_Length = 0;
        public byte BTaddr_Length = 0;
        public Int32 ITEver = 0;

        public byte MIC_Vol = 0;
        public byte SPK_Vol = 0;
        public byte Analogic_In_Vol = 0;
        public byte REC_TIME = 0;
        /// <summary>
        /// This is filled by reference from AudioConnon.getSystemDefaultSpeaker or from the file.
        /// SaveSetting writes it as a length-prefixed string, and BinaryWriter throws on a null
        /// string.
        /// </summary>
        public string SYSTEM_AUDIO_Device;
        private string FileName;

        public string TX_Version = "";
        public string RX_Version = "";
        public string USB_Version = "";
        public string DSP_Version = "";
        public string MCU_Version = "";
        public string BLE_Version = "";

        /// <summary>
        /// Conexant_Version, Conexant_Revsion and Voltage_Level_L_Low are neither read nor written
        /// by ReadValue and SaveSetting, so they do not survive a save and reload.
        /// </summary>
        public string Conexant_Version;
        public string Conexant_Revsion;

        public float Voltage_Level_L_Low = 0;
        public float Battery_level = 0;

        public string COMPort = "";

        //#0040165 Force UI setting value for FW update Station 
        public Int32 Dectet_time = 5;
        public Int32 Force_Max = 800;
        public Int32 Force_Min = 500;
        public string Force_SiteName = "DT Clamping Force01";
        public string Force_LineName = "DT_P05";

        /// <summary>
        /// Sets Battery_level to 3.9 before calling _TestValue, which leaves it alone, then sets
        /// the COM port and force defaults again after _TestValue has already set them.
        /// </summary>
        public FGTestValue(string _FileName, byte _SN,Int32  _itever)
        {
            FileName = _FileName;
            SPK_Vol = 50;
            MIC_Vol = 50;
            Analogic_In_Vol = 50;
            REC_TIME = 5;
            Battery_level = 3.9f;
            _TestValue(_SN, _itever);
            //#0040165 Force UI setting value for FW update Station 
            COMPort = "";
            Dectet_time = 5;
            Force_Max = 800;
            Force_Min = 500;
            Force_SiteName = "DT Clamping Force01";
            Force_LineName = "DT_P05";
        }
        /// <summary>
        /// Uses the fixed file name and passes SN length 15 and ITEver 7725. Battery_level is not
        /// set here, so it keeps its field initializer of 0.
        /// </summary>
        public FGTestValue()
        {
            FileName = "Gen2E_FG_Test_Value.dat";
            SPK_Vol = 50;
            MIC_Vol = 50;
            Analogic_In_Vol = 50;
            REC_TIME = 5;
            _TestValue(15, 7725);
        }
        /// <summary>
        /// BTaddr_Length is always 12 whatever the arguments. The version strings, COM port and
        /// force limits are reset to fixed defaults on every call.
        /// </summary>
        private void _TestValue(byte _SN,Int32 _itever)
        {
            AudioConnon _Audio = new AudioConnon();

            SN_Length = _SN;
            BTaddr_Length = 12;
            ITEver = _itever;

            TX_Version = "20";
            RX_Version = "20";
            USB_Version = "0025";
            DSP_Version = "0009";
            MCU_Version = "0016";
            BLE_Version = "0100";
            COMPort = "";

            //#0040165 Force UI setting value for FW update Station 
            Dectet_time = 5;
            Force_Max = 800;
            Force_Min = 500;
            _Audio.getSystemDefaultSpeaker(ref SYSTEM_AUDIO_Device);
            Force_SiteName = "DT Clamping Force01";
            Force_LineName = "DT_P05";
        }

        public bool ReadValue()
        {
            // If the file is missing, this returns false and every field keeps its constructor
            // value. A short file throws EndOfStreamException partway through, after some fields
            // have already been replaced.
            if (System.IO.File.Exists(Environment.CurrentDirectory + "\\" + FileName))
            {
                System.IO.FileStream _FileStream = System.IO.File.OpenRead(Environment.CurrentDirectory + "\\" + FileName);
                // Disposing the reader also closes _FileStream.
                using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_FileStream))
                {

                    SN_Length = _BinaryReader.ReadByte();
                    BTaddr_Length = _BinaryReader.ReadByte();
                    ITEver = _BinaryReader.ReadInt32();

                    MIC_Vol = _BinaryReader.ReadByte();
                    SPK_Vol = _BinaryReader.ReadByte();
                    Analogic_In_Vol = _BinaryReader.ReadByte();
                    REC_TIME = _BinaryReader.ReadByte();
                    SYSTEM_AUDIO_Device = _BinaryReader.ReadString();

                    TX_Version = _BinaryReader.ReadString();
                    RX_Version = _BinaryReader.ReadString();
                    USB_Version = _BinaryReader.ReadString();
                    DSP_Version = _BinaryReader.ReadString();
                    MCU_Version = _BinaryReader.ReadString();
                    BLE_Version = _BinaryReader.ReadString();
                    // Battery_level sits between the version strings and COMPort as a 4-byte
                    // float; moving it would shift every field read after it.
                    Battery_level = _BinaryReader.ReadSingle();

                    COMPort = _BinaryReader.ReadString();

                    //#0040165 Force UI setting value for FW update Station 
                    Dectet_time = _BinaryReader.ReadInt32();
                    Force_Max = _BinaryReader.ReadInt32();
                    Force_Min = _BinaryReader.ReadInt32();
                    Force_SiteName = _BinaryReader.ReadString();
                    Force_LineName = _BinaryReader.ReadString();
                    return true;
                }
            }
            return false;
        }
        public void SaveSetting()
        {
            // File.Create empties any existing file first, so an interrupted write leaves a short
            // file that ReadValue cannot read to the end.
            System.IO.FileStream _FileStream = System.IO.File.Create(Environment.CurrentDirectory + "\\" + FileName);
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_FileStream))
            {

                _BinaryWriter.Write(SN_Length);
                _BinaryWriter.Write(BTaddr_Length);
                _BinaryWriter.Write(ITEver);

                _BinaryWriter.Write(MIC_Vol);
                _BinaryWriter.Write(SPK_Vol);
                _BinaryWriter.Write(Analogic_In_Vol);
                _BinaryWriter.Write(REC_TIME);
                // Each string is written with a length prefix, which is how ReadString later finds
                // where it ends.
                _BinaryWriter.Write(SYSTEM_AUDIO_Device);

                _BinaryWriter.Write(TX_Version);
                _BinaryWriter.Write(RX_Version);
                _BinaryWriter.Write(USB_Version);
                _BinaryWriter.Write(DSP_Version);
                _BinaryWriter.Write(MCU_Version);
                _BinaryWriter.Write(BLE_Version);
                _BinaryWriter.Write(Battery_level);

                _BinaryWriter.Write(COMPort);

                //#0040165 Force UI setting value for FW update Station 
                _BinaryWriter.Write(Dectet_time);
                _BinaryWriter.Write(Force_Max);
                _BinaryWriter.Write(Force_Min);
                _BinaryWriter.Write(Force_SiteName);
                _BinaryWriter.Write(Force_LineName);

                _BinaryWriter.Flush();
            }
        }
    }
}
