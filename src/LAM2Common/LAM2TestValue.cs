/*
 * Keeps a set of numeric min/max limits, chained base-address/size pairs, file paths, version
 * strings, connection and shipping fields in one object, and persists them as a flat binary file
 * in the working directory. Each of the four constructors sets the file name, SN_Length and the
 * seven set* strings, then calls _LAM2TestValue, which gives every other field a default and
 * allocates the fixed-length arrays. ReadValue and SaveSetting go through the fields in one shared
 * order with BinaryReader and BinaryWriter. The file has no header, version or length markers, so
 * the order and types in those two methods are the file format and must change together.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace LAM2Common
{
    /// <summary>
    /// Plain data holder with public fields. ReadValue needs the arrays that _LAM2TestValue
    /// allocates, because it fills them in place instead of creating new ones.
    /// </summary>
    public class LAM2TestValue
    {
        /// <summary>
        /// File name only, not a path. ReadValue and SaveSetting join it to
        /// Environment.CurrentDirectory at call time, so the file moves when the process working
        /// directory changes.
        /// </summary>
        public string FileName;
        /// <summary>
        /// First value in the file, stored as a single byte. The parameterless constructor defaults
        /// it to 15, and the other constructors take it from the caller.
        /// </summary>
        public byte SN_Length;
        /// <summary>
        /// Per-channel limit pairs AI0..AI7. They are stored in Max-then-Min order for each
        /// channel, and the constructor arguments follow the same order.
        /// </summary>
        public float AI0_Max;
        public float AI0_Min;
        public float AI1_Max;
        public float AI1_Min;
        public float AI2_Max;
        public float AI2_Min;
        public float AI3_Max;
        public float AI3_Min;
        public float AI4_Max;
        public float AI4_Min;
        public float AI5_Max;
        public float AI5_Min;
        public float AI6_Max;
        public float AI6_Min;
        public float AI7_Max;
        public float AI7_Min;
        /// <summary>
        /// Last limit pair in the leading float block of the file, written right after AI7_Min.
        /// </summary>
        public float Current_Max;
        public float Current_Min;
        /// <summary>
        /// Written with BinaryWriter.Write(string), which throws on null. That is why the
        /// constructors without these arguments set them to "" instead of leaving them null.
        /// </summary>
        public string setManufacturerNmae;
        public string setProductName;
        public string setModelName;
        public string setHardwareVersion;
        public string setFirmwareVersion;
        public string setAppBundleID;
        public string setEAProtocolID;
        /// <summary>
        /// Region table. _LAM2TestValue computes most base addresses by chaining the previous base
        /// plus size. ReadValue then replaces all of them with whatever the file holds, without
        /// checking that chain.
        /// </summary>
        public uint Bootloader_BaseAddr;
        public uint Bootloader_Size;
        public uint App0Params_BaseAddr;
        public uint App0Params_Size;
        public uint App0FW_BaseAddr;
        public uint App0FW_Size;
        public uint App0Data_BaseAddr;
        public uint App0Data_Size;
        public uint App1Params_BaseAddr;
        public uint App1Params_Size;
        public uint App1FW_BaseAddr;
        public uint App1FW_Size;
        public uint App1Data_BaseAddr;
        public uint App1Data_Size;
        public uint BrandParams_BaseAddr;
        public uint BrandParams_Size;
        public uint WorkingParams_BaseAddr;
        public uint WorkingParams_Size;
        public uint PersistentSettings_BaseAddr;
        public uint PersistentSettings_Size;
        /// <summary>
        /// Single-float settings stored right after the App1Data pair, in declaration order:
        /// volume, then FB L/R min/max, then FF L/R min/max.
        /// </summary>
        public float PC_Speaker_Volume;
        public float FB_MIC_AMPLITUDE_L_MIN;
        public float FB_MIC_AMPLITUDE_L_MAX;
        public float FB_MIC_AMPLITUDE_R_MIN;
        public float FB_MIC_AMPLITUDE_R_MAX;
        public float FF_MIC_AMPLITUDE_L_MIN;
        public float FF_MIC_AMPLITUDE_L_MAX;
        public float FF_MIC_AMPLITUDE_R_MIN;
        public float FF_MIC_AMPLITUDE_R_MAX;
        public float MIC1_MIN;
        public float MIC1_MAX;
        public float MIC2_MIN;
        public float MIC2_MAX;
        /// <summary>
        /// Stored as a 32-bit int by both ReadInt32 and Write(int). Changing its type would shift
        /// every later field in the file.
        /// </summary>
        public int TSAFrequency;
        public int dBGain;
        public float Gfb;
        public float Gff;
        public float Lref;
        public float FFref;
        /// <summary>
        /// Strings from BootloaderVer through ShippingNO sit together in the file, between iv2 and
        /// the five tick bytes.
        /// </summary>
        public string BootloaderVer;
        public string serialNumber;
        public string CustomerPO;
        public string Destination;
        public string ShippingNO;
        /// <summary>
        /// Loop counter shared by ReadValue and SaveSetting. Because it is an instance field, those
        /// two methods should not run at the same time on one object.
        /// </summary>
        private int i;
        /// <summary>
        /// Five single-byte values saved and loaded as a block. _LAM2TestValue defaults them to 0
        /// for the bootloader and 1 for the rest.
        /// </summary>
        public byte Bootloader_Tick;
        public byte Persistent_Tick;
        public byte Application_Tick;
        public byte Parameters_Tick;
        public byte Data_Tick;
        /// <summary>
        /// Relative path strings, stored length-prefixed in the file right after key3 and iv3.
        /// </summary>
        public string Bootloder_Path;
        public string Persistent_Path;
        public string Application_Path;
        public string Parameters_Path;
        public string Data_Path;
        public string Soundcheck_Path;
        public string Application_Version;
        public string Parameters_Version;
        public string Data_Version;
        /// <summary>
        /// Written with Write(byte[]), which stores the raw bytes with no length. ReadValue reads
        /// exactly 2 bytes for each, so every key and iv must hold exactly 2 bytes or the later
        /// fields are misread.
        /// </summary>
        public byte[] key1;
        public byte[] key2;
        public byte[] key3;
        public byte[] key4;
        public byte[] iv1;
        public byte[] iv2;
        public byte[] iv3;
        public byte[] iv4;
        /// <summary>
        /// Connection strings stored after key4 and iv4, in the order address, user, password.
        /// </summary>
        public string Seriver_IP;
        public string UserName;
        public string Password;
        /// <summary>
        /// Per-index limit arrays. Both file methods loop over exactly 8 elements, so each array
        /// must have at least 8. Any extra elements are neither saved nor loaded.
        /// </summary>
        public float[] L_FB_Amplitude_Min;
        public float[] L_FB_Amplitude_Max;
        public float[] L_FF_Amplitude_Min;
        public float[] L_FF_Amplitude_Max;
        public float[] R_FB_Amplitude_Min;
        public float[] R_FB_Amplitude_Max;
        public float[] R_FF_Amplitude_Min;
        public float[] R_FF_Amplitude_Max;
        public float[] MIC_1_Amplitude_Min;
        public float[] MIC_1_Amplitude_Max;
        public float[] MIC_2_Amplitude_Min;
        public float[] MIC_2_Amplitude_Max;
        /// <summary>
        /// Same 8-element rule as the amplitude arrays. In the file the THD block follows all the
        /// amplitude arrays.
        /// </summary>
        public float[] L_FB_THD_Min;
        public float[] L_FB_THD_Max;
        public float[] L_FF_THD_Min;
        public float[] L_FF_THD_Max;
        public float[] R_FB_THD_Min;
        public float[] R_FB_THD_Max;
        public float[] R_FF_THD_Min;
        public float[] R_FF_THD_Max;
        public float[] MIC_1_THD_Min;
        public float[] MIC_1_THD_Max;
        public float[] MIC_2_THD_Min;
        public float[] MIC_2_THD_Max;
        /// <summary>
        /// Declaration order differs from file order. The file stores L_Max, L_Min, R_Max, R_Min,
        /// then Kita_Speaker_Volume.
        /// </summary>
        public float Speaker_L_Max;
        public float Speaker_L_Min;
        public float Speaker_R_Min;
        public float Speaker_R_Max;
        public float Kita_Speaker_Volume;
        /// <summary>
        /// Four-element arrays. The file stores GoldenTrim before GoldenVrms, at the very end.
        /// </summary>
        public float[] GoldenVrms;
        public float[] GoldenTrim;
        /// <summary>
        /// Stored as a float, right after Kita_Speaker_Volume and before Gfb.
        /// </summary>
        public float PC_Gain;
        /// <summary>
        /// Last string in the file, followed only by the two 4-element golden arrays.
        /// </summary>
        public string MIC_Device_ID;

        /// <summary>
        /// Takes the identity strings from the caller but no limits. The call to _LAM2TestValue
        /// then applies the same nine 5/0 pairs as the parameterless constructor.
        /// </summary>
        public LAM2TestValue(string _FileName, byte _SN ,string _setManufacturerNmae
                     , string _setProductName
                     , string _setModelName
                     , string _setHardwareVersion
                     , string _setFirmwareVersion
                     , string _setAppBundleID
                     , string _setEAProtocolID )
        {
            //設定FileName
            FileName = _FileName;
            SN_Length = _SN;
            //_setManufacturerNmae
            setManufacturerNmae = _setManufacturerNmae;
            //   setProductName
            setProductName = _setProductName;
            //  setModelName
            setModelName = _setModelName;
            // setHardwareVersion
            setHardwareVersion = _setHardwareVersion;
            //  setFirmwareVersion
            setFirmwareVersion = _setFirmwareVersion;
            //  setAppBundleID
            setAppBundleID = _setAppBundleID;
            //  setEAProtocolID;
            setEAProtocolID = _setEAProtocolID;

            // Nine max/min pairs: AI0..AI7 each get Max 5 and Min 0, and the ninth pair sets
            // Current_Max 5 and Current_Min 0.
            _LAM2TestValue( 5,
             0,
            5,
 0,
            5,
 0,
             5,
 0,
            5,
 0,
             5,
 0,
            5,
 0,
            5,
 0,
           5,
 0);
        }

        /// <summary>
        /// Fullest constructor: identity strings plus all nine limit pairs, passed on unchanged to
        /// _LAM2TestValue.
        /// </summary>
        public LAM2TestValue(string _FileName,
                          byte _SN,
                 string _setManufacturerNmae
                , string _setProductName
                , string _setModelName
                , string _setHardwareVersion
                , string _setFirmwareVersion
                , string _setAppBundleID
                , string _setEAProtocolID
                          ,
            float AI0_max,
            float AI0_min,
            float AI1_max,
            float AI1_min,
            float AI2_max,
            float AI2_min,
            float AI3_max,
            float AI3_min,
            float AI4_max,
            float AI4_min,
            float AI5_max,
            float AI5_min,
            float AI6_max,
            float AI6_min,
            float AI7_max,
            float AI7_min,
            float Current_max,
            float Current_min)
        {
            //設定FileName
            FileName = _FileName;
            SN_Length = _SN;
            //_setManufacturerNmae
            setManufacturerNmae = _setManufacturerNmae;
            //   setProductName
            setProductName = _setProductName;
            //  setModelName
            setModelName = _setModelName;
            // setHardwareVersion
            setHardwareVersion = _setHardwareVersion;
            //  setFirmwareVersion
            setFirmwareVersion = _setFirmwareVersion;
            //  setAppBundleID
            setAppBundleID = _setAppBundleID;
            //  setEAProtocolID;
            setEAProtocolID = _setEAProtocolID;
            // Every field not set above, including the region table, paths, arrays and shipping
            // fields, gets its default in this call.
            _LAM2TestValue(AI0_max, AI0_min, AI1_max, AI1_min, AI2_max, AI2_min, AI3_max, AI3_min, AI4_max, AI4_min, AI5_max, AI5_min, AI6_max, AI6_min, AI7_max, AI7_min, Current_max, Current_min);
        }


        /// <summary>
        /// Limits without identity strings. The seven set* fields become "" so SaveSetting can
        /// write them without a null argument.
        /// </summary>
        public LAM2TestValue(string _FileName,
            byte _SN,
            float AI0_max,
            float AI0_min,
            float AI1_max,
            float AI1_min,
            float AI2_max,
            float AI2_min,
            float AI3_max,
            float AI3_min,
            float AI4_max,
            float AI4_min,
            float AI5_max,
            float AI5_min,
            float AI6_max,
            float AI6_min,
            float AI7_max,
            float AI7_min,
            float Current_max,
            float Current_min)
        {
            //設定FileName
            FileName = _FileName;
            SN_Length = _SN;
            //_setManufacturerNmae
            setManufacturerNmae = "";
            //   setProductName
            setProductName = "";
            //  setModelName
            setModelName = "";
            // setHardwareVersion
            setHardwareVersion = "";
            //  setFirmwareVersion
            setFirmwareVersion = "";
            //  setAppBundleID
            setAppBundleID = "";
            //  setEAProtocolID;
            setEAProtocolID = "";
            _LAM2TestValue(AI0_max, AI0_min, AI1_max, AI1_min, AI2_max, AI2_min, AI3_max, AI3_min, AI4_max, AI4_min, AI5_max, AI5_min, AI6_max, AI6_min, AI7_max, AI7_min, Current_max, Current_min);
        }



        /// <summary>
        /// Default setup: file name PCBA_Test_Value.dat in the working directory, SN_Length 15,
        /// empty identity strings, and 5/0 for every limit pair.
        /// </summary>
        public LAM2TestValue()
        {
            //設定FileName
            FileName = "PCBA_Test_Value.dat";
            SN_Length = 15;
            //_setManufacturerNmae
            setManufacturerNmae = "";
            //   setProductName
            setProductName ="";
            //  setModelName
            setModelName = "";
            // setHardwareVersion
            setHardwareVersion = "";
            //  setFirmwareVersion
            setFirmwareVersion = "";
            //  setAppBundleID
            setAppBundleID = "";
            //  setEAProtocolID;
            setEAProtocolID = "";
            // Same nine 5/0 pairs as the first constructor. Callers typically follow construction
            // with ReadValue to replace these defaults when the file exists.
            _LAM2TestValue(5, 0,
                       5, 0,
                       5, 0,
                       5, 0,
                       5, 0,
                       5, 0,
                       5, 0,
                       5, 0,
                       5, 0);
        }

        /// <summary>
        /// PCBA Value的初始化
        /// </summary>
        /// <param name="AI0_max">最大震幅</param>
        /// <param name="AI0_min">最小震幅</param>
        private void _LAM2TestValue(float AI0_max,
                                    float AI0_min,
                                    float AI1_max,
                                    float AI1_min,
                                    float AI2_max,
                                    float AI2_min,
                                    float AI3_max,
                                    float AI3_min,
                                    float AI4_max,
                                    float AI4_min,
                                    float AI5_max,
                                    float AI5_min,
                                    float AI6_max,
                                    float AI6_min,
                                    float AI7_max,
                                    float AI7_min,
                                    float Current_max,
                                    float Current_min)
        {
            // 設定最大值與最小值
            AI0_Max = AI0_max;
            AI0_Min = AI0_min;
            AI1_Max = AI1_max;
            AI1_Min = AI1_min;
            AI2_Max = AI2_max;
            AI2_Min = AI2_min;
            AI3_Max = AI3_max;
            AI3_Min = AI3_min;
            AI4_Max = AI4_max;
            AI4_Min = AI4_min;
            AI5_Max = AI5_max;
            AI5_Min = AI5_min;
            AI6_Max = AI6_max;
            AI6_Min = AI6_min;
            AI7_Max = AI7_max;
            AI7_Min = AI7_min;
            Current_Max = Current_max;
            Current_Min = Current_min;

            // Region layout: each base after the bootloader, except PersistentSettings, is the
            // previous base plus its size. Changing one size moves every chained region after it.
            // Bootloader covers 0x0 to 0x20000.
            Bootloader_BaseAddr = 0x00000000;
            Bootloader_Size = 0x00020000;

          
            // 0x0 + 0x20000 = 0x20000.
            BrandParams_BaseAddr = (Bootloader_BaseAddr + Bootloader_Size);
            BrandParams_Size = 0x00020000;

            // 0x20000 + 0x20000 = 0x40000. With size 0x8000 it ends at 0x48000.
            WorkingParams_BaseAddr = (BrandParams_BaseAddr + BrandParams_Size);
            WorkingParams_Size = 0x00008000;

            // Set directly rather than chained. 0x48000 equals the end of WorkingParams, but
            // growing WorkingParams_Size would not move this region.
            PersistentSettings_BaseAddr = 0x00048000;
            PersistentSettings_Size = 0x00010000;

            // 0x48000 + 0x10000 = 0x58000. The rest of the chain starts from PersistentSettings,
            // not from WorkingParams.
            App0Params_BaseAddr = (PersistentSettings_BaseAddr + PersistentSettings_Size);
            App0Params_Size = 0x00010000;

            // 0x58000 + 0x10000 = 0x68000.
            App0FW_BaseAddr = (App0Params_BaseAddr + App0Params_Size);
            App0FW_Size = 0x000C4000;

            // 0x68000 + 0xC4000 = 0x12C000, the largest region in the table.
            App0Data_BaseAddr = (App0FW_BaseAddr + App0FW_Size);
            App0Data_Size = 0x00010000;

            // 0x12C000 + 0x10000 = 0x13C000.
            App1Params_BaseAddr = (App0Data_BaseAddr + App0Data_Size);
            App1Params_Size = 0x00010000;

            // 0x13C000 + 0x10000 = 0x14C000.
            App1FW_BaseAddr = (App1Params_BaseAddr + App1Params_Size);
            App1FW_Size = 0x00010000;

            // 0x14C000 + 0x10000 = 0x15C000, ending at 0x16C000.
            App1Data_BaseAddr = (App1FW_BaseAddr + App1FW_Size);
            App1Data_Size = 0x00010000;

            // Each FB, FF and MIC single limit defaults to the window 420 to 470.
            PC_Speaker_Volume = 0.5F;
            //FB Left
            FB_MIC_AMPLITUDE_L_MIN = 420.0F;
            FB_MIC_AMPLITUDE_L_MAX = 470.0F;
            //FB Right
            FB_MIC_AMPLITUDE_R_MIN = 420.0F;
            FB_MIC_AMPLITUDE_R_MAX = 470.0F;
            //FF Left
            FF_MIC_AMPLITUDE_L_MIN = 420.0F;
            FF_MIC_AMPLITUDE_L_MAX = 470.0F;
            //FF Right
            FF_MIC_AMPLITUDE_R_MIN = 420.0F;
            FF_MIC_AMPLITUDE_R_MAX = 470.0F;
            //MIC Amplitude Min Value
            MIC1_MIN = 420.0F;
            MIC1_MAX = 470.0F;
            MIC2_MIN = 420.0F;
            MIC2_MAX = 470.0F;
            // Int field given in hex. The file stores it as a 4-byte int.
            TSAFrequency = 0x000002EE;
            dBGain = 15;

            // Default version text. ReadValue overwrites it from the file.
            BootloaderVer = "1.3.4";
            // One byte per flash region, saved and loaded as a block of five before key3, iv3 and
            // the paths.
            Bootloader_Tick = 0;
            Persistent_Tick = 1;
            Application_Tick = 1;
            Parameters_Tick = 1;
            Data_Tick = 1;


            // Backslash-separated paths relative to an fw folder. Nothing here checks that the
            // files exist.
            Bootloder_Path = "fw\\X890A_Bootloader_v1.2.1.bin";
            Persistent_Path = "fw\\persistentBinary.bin";
            Application_Path = "fw\\firmwareBinary.bin";
            Parameters_Path = "fw\\paramsBinary.bin";
            Data_Path = "fw\\dataBinary.bin";
            Soundcheck_Path = "";

            // Version strings, stored in the file after Soundcheck_Path in this order.
            Application_Version = "0.29.6";
            Parameters_Version = "0.0.19";
            Data_Version = "0.0.18";

            // Defaults for the connection strings. Whatever is set here is written to the file by
            // SaveSetting.
            Seriver_IP = "203.0.113.10";
            UserName = "testuser";
            Password = "<password>";

            // Each key and iv starts as a 2-byte array, the exact length ReadValue expects when it
            // reads them back.
            key1 = new byte[] { 0x00, 0x00 };

            key2 = new byte[] { 0x00, 0x00 };

            key3 = new byte[] { 0x00, 0x00 };

            key4 = new byte[] { 0x00, 0x00 };

            iv1 = new byte[] { 0x00, 0x00 };

            iv2 = new byte[] { 0x00, 0x00 };

            iv3 = new byte[] { 0x00, 0x00 };

            iv4 = new byte[] { 0x00, 0x00 };
            
            // Arrays are allocated only here. ReadValue writes into them element by element, so
            // they must exist and hold 8 entries before any read.
            L_FF_Amplitude_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F };
            L_FF_Amplitude_Max = new float[] { 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F };

            L_FB_Amplitude_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F };
            L_FB_Amplitude_Max = new float[] { 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F };
            //FF Right
            R_FF_Amplitude_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F };
            R_FF_Amplitude_Max = new float[] { 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F };

            R_FB_Amplitude_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F };
            R_FB_Amplitude_Max = new float[] { 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F };
            //MIC Amplitude Min Value
            MIC_1_Amplitude_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F };
            MIC_1_Amplitude_Max = new float[] { 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F };

            MIC_2_Amplitude_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F };
            MIC_2_Amplitude_Max = new float[] { 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F, 500.0F };

            // For the THD minimums, the first six indexes default to -100 and the last two to
            // -500. Every maximum is 100.
            L_FF_THD_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -500.0F, -500.0F };
            L_FF_THD_Max = new float[] { 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, +100.0F, +100.0F };

            L_FB_THD_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -500.0F, -500.0F };
            L_FB_THD_Max = new float[] { 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, +100.0F, +100.0F };
            //FF Right
            R_FF_THD_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -500.0F, -500.0F };
            R_FF_THD_Max = new float[] { 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, +100.0F, +100.0F };

            R_FB_THD_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -500.0F, -500.0F };
            R_FB_THD_Max = new float[] { 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, +100.0F, +100.0F };

            MIC_1_THD_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -500.0F, -500.0F };
            MIC_1_THD_Max = new float[] { 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, +100.0F, +100.0F };

            MIC_2_THD_Min = new float[] { -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -100.0F, -500.0F, -500.0F };
            MIC_2_THD_Max = new float[] { 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, 100.0F, +100.0F, +100.0F };

            // Speaker window defaults to 0..100 on both sides.
            Speaker_L_Max = 100.0F;
            Speaker_L_Min = 0.0F;
            Speaker_R_Max = 100.0F;
            Speaker_R_Min = 0.0F;
            Kita_Speaker_Volume = 0.0F;

            // Integer literal stored into a float field, giving 50.0.
            PC_Gain = 50;

            Gfb = 0.0F;
            Gff = 0.0F;
            Lref = 0.0F;
            FFref = 0.0F;
            MIC_Device_ID = "";
            // Four entries each, all 1.0, read and written by 4-step loops.
            GoldenTrim = new float[] { 1.0F, 1.0F, 1.0F, 1.0F };

            // Alternating 12 and 1 across the four entries.
            GoldenVrms = new float[] { 12.0F, 1.0F, 12.0F, 1.0F };


            // Shipping string defaults. SaveSetting writes them after BootloaderVer.
            serialNumber = "1712-0000501";
            CustomerPO = "4500152418";
            Destination = "Example Site";
            ShippingNO = "574009";
        
        }

        /// <summary>
        /// 讀取設定資料
        /// </summary>
        public bool ReadValue()
        {
            // Returns false and leaves every field unchanged when the file is absent. Fields are
            // filled in the same order SaveSetting writes them.
            if (File.Exists(System.Environment.CurrentDirectory + "\\" + FileName))
            {
                // Disposing the BinaryReader at the end of the using block also closes this
                // stream.
                FileStream _FileStream = File.OpenRead(System.Environment.CurrentDirectory + "\\" + FileName);
                using (BinaryReader _BinaryReader = new BinaryReader(_FileStream))
                {
                    // No header is read. The first byte goes straight into SN_Length, so a file
                    // from another writer is parsed as-is.
                    SN_Length = _BinaryReader.ReadByte();
                    AI0_Max = _BinaryReader.ReadSingle();
                    AI0_Min = _BinaryReader.ReadSingle();

                    AI1_Max = _BinaryReader.ReadSingle();
                    AI1_Min = _BinaryReader.ReadSingle();

                    AI2_Max = _BinaryReader.ReadSingle();
                    AI2_Min = _BinaryReader.ReadSingle();

                    AI3_Max = _BinaryReader.ReadSingle();
                    AI3_Min = _BinaryReader.ReadSingle();

                    AI4_Max = _BinaryReader.ReadSingle();
                    AI4_Min = _BinaryReader.ReadSingle();

                    AI5_Max = _BinaryReader.ReadSingle();
                    AI5_Min = _BinaryReader.ReadSingle();

                    AI6_Max = _BinaryReader.ReadSingle();
                    AI6_Min = _BinaryReader.ReadSingle();

                    AI7_Max = _BinaryReader.ReadSingle();
                    AI7_Min = _BinaryReader.ReadSingle();

                    Current_Max = _BinaryReader.ReadSingle();
                    Current_Min = _BinaryReader.ReadSingle();

                    // ReadString expects the length-prefixed strings that
                    // BinaryWriter.Write(string) produces.
                    setManufacturerNmae = _BinaryReader.ReadString();
                    setProductName = _BinaryReader.ReadString();
                    setModelName = _BinaryReader.ReadString();
                    setHardwareVersion = _BinaryReader.ReadString();
                    setFirmwareVersion = _BinaryReader.ReadString();
                    // setFirmwareVersion is read twice to match the two writes in SaveSetting. The
                    // second read wins, and dropping either side would shift every later field.
                    setFirmwareVersion = _BinaryReader.ReadString();
                    setAppBundleID = _BinaryReader.ReadString();
                    setEAProtocolID = _BinaryReader.ReadString();


                    // Replaces the computed region table with the file values. Nothing checks here
                    // that bases still chain to base plus size.
                    Bootloader_BaseAddr = _BinaryReader.ReadUInt32();
                    Bootloader_Size = _BinaryReader.ReadUInt32();          

                    BrandParams_BaseAddr = _BinaryReader.ReadUInt32();
                    BrandParams_Size = _BinaryReader.ReadUInt32();

                    WorkingParams_BaseAddr = _BinaryReader.ReadUInt32();
                    WorkingParams_Size = _BinaryReader.ReadUInt32();

                    PersistentSettings_BaseAddr = _BinaryReader.ReadUInt32();
                    PersistentSettings_Size = _BinaryReader.ReadUInt32();

                    App0Params_BaseAddr = _BinaryReader.ReadUInt32();
                    App0Params_Size = _BinaryReader.ReadUInt32();

                    App0FW_BaseAddr = _BinaryReader.ReadUInt32();
                    App0FW_Size = _BinaryReader.ReadUInt32();

                    App0Data_BaseAddr = _BinaryReader.ReadUInt32(); 
                    App0Data_Size = _BinaryReader.ReadUInt32(); 

                    App1Params_BaseAddr = _BinaryReader.ReadUInt32(); 
                    App1Params_Size  = _BinaryReader.ReadUInt32(); 

                    App1FW_BaseAddr= _BinaryReader.ReadUInt32(); 
                    App1FW_Size = _BinaryReader.ReadUInt32();

                    App1Data_BaseAddr = _BinaryReader.ReadUInt32(); 
                    App1Data_Size = _BinaryReader.ReadUInt32();


                    PC_Speaker_Volume = _BinaryReader.ReadSingle();
                    FB_MIC_AMPLITUDE_L_MIN = _BinaryReader.ReadSingle();
                    FB_MIC_AMPLITUDE_L_MAX = _BinaryReader.ReadSingle();
                    FB_MIC_AMPLITUDE_R_MIN = _BinaryReader.ReadSingle();
                    FB_MIC_AMPLITUDE_R_MAX = _BinaryReader.ReadSingle();

                    FF_MIC_AMPLITUDE_L_MIN = _BinaryReader.ReadSingle();
                    FF_MIC_AMPLITUDE_L_MAX = _BinaryReader.ReadSingle();
                    FF_MIC_AMPLITUDE_R_MIN = _BinaryReader.ReadSingle();
                    FF_MIC_AMPLITUDE_R_MAX = _BinaryReader.ReadSingle();


                    MIC1_MIN = _BinaryReader.ReadSingle();
                    MIC1_MAX = _BinaryReader.ReadSingle();
                    MIC2_MIN = _BinaryReader.ReadSingle();
                    MIC2_MAX = _BinaryReader.ReadSingle();

                    // Two 4-byte ints, matching Write(int) for TSAFrequency and dBGain.
                    TSAFrequency = _BinaryReader.ReadInt32();
                    dBGain = _BinaryReader.ReadInt32();

                    // ReadBytes returns fewer than 2 bytes at end of stream instead of throwing,
                    // so a short file can leave a key or iv shorter than 2.
                    key1 = _BinaryReader.ReadBytes(2);
                    iv1 = _BinaryReader.ReadBytes(2);
                    key2 = _BinaryReader.ReadBytes(2);
                    iv2 = _BinaryReader.ReadBytes(2);

                    BootloaderVer = _BinaryReader.ReadString();
                    serialNumber = _BinaryReader.ReadString();
                    CustomerPO = _BinaryReader.ReadString();
                    Destination = _BinaryReader.ReadString();
                    ShippingNO = _BinaryReader.ReadString(); 
                    // Five single bytes, in the same order as the Tick fields in SaveSetting.
                    Bootloader_Tick = _BinaryReader.ReadByte();
                    Persistent_Tick = _BinaryReader.ReadByte();
                    Application_Tick = _BinaryReader.ReadByte();
                    Parameters_Tick = _BinaryReader.ReadByte();
                    Data_Tick = _BinaryReader.ReadByte();

                    key3 = _BinaryReader.ReadBytes(2);
                    iv3 = _BinaryReader.ReadBytes(2);
                    Bootloder_Path = _BinaryReader.ReadString(); 
                    Persistent_Path = _BinaryReader.ReadString();
                    Application_Path = _BinaryReader.ReadString();
                    Parameters_Path = _BinaryReader.ReadString();
                    Data_Path = _BinaryReader.ReadString();

                    Soundcheck_Path = _BinaryReader.ReadString();
                    Application_Version = _BinaryReader.ReadString();
                    Parameters_Version = _BinaryReader.ReadString();
                    Data_Version = _BinaryReader.ReadString();

                    key4 = _BinaryReader.ReadBytes(2);
                    iv4 = _BinaryReader.ReadBytes(2);
                    Seriver_IP = _BinaryReader.ReadString();
                    UserName = _BinaryReader.ReadString();
                    Password = _BinaryReader.ReadString();

                    // Fills the existing arrays in place. Each needs at least 8 elements, or an
                    // IndexOutOfRangeException stops the read midway.
                    for (i = 0; i < 8; i++)
                        L_FF_Amplitude_Min[i] = _BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                        L_FF_Amplitude_Max[i] = _BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        L_FB_Amplitude_Min[i] = _BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        L_FB_Amplitude_Max[i] = _BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        R_FF_Amplitude_Min[i] = _BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        R_FF_Amplitude_Max[i] = _BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        R_FB_Amplitude_Min[i] = _BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        R_FB_Amplitude_Max[i] = _BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        MIC_1_Amplitude_Min[i] = _BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                        MIC_1_Amplitude_Max[i] = _BinaryReader.ReadSingle();


                    for (i = 0; i < 8; i++)
                        MIC_2_Amplitude_Min[i] = _BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                        MIC_2_Amplitude_Max[i] = _BinaryReader.ReadSingle();

                    // THD arrays follow the MIC_2 amplitude arrays, with Min before Max for each.
                    for (i = 0; i < 8; i++)
                        L_FF_THD_Min[i] = _BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                         L_FF_THD_Max[i] =_BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        L_FB_THD_Min[i] = _BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                        L_FB_THD_Max[i] = _BinaryReader.ReadSingle();

                    for(i=0;i<8;i++)
                        R_FF_THD_Min[i]= _BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                        R_FF_THD_Max[i]= _BinaryReader.ReadSingle();

                    for (i = 0; i < 8; i++)
                        R_FB_THD_Min[i]= _BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                        R_FB_THD_Max[i] = _BinaryReader.ReadSingle();


                    for (i = 0; i < 8; i++)
                        MIC_1_THD_Min[i] = _BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                        MIC_1_THD_Max[i] = _BinaryReader.ReadSingle();


                    for(i=0;i<8;i++)
                        MIC_2_THD_Min[i]=_BinaryReader.ReadSingle();
                    for (i = 0; i < 8; i++)
                        MIC_2_THD_Max[i] = _BinaryReader.ReadSingle();


                    // Max then Min for each side, matching SaveSetting rather than the declaration
                    // order.
                    Speaker_L_Max = _BinaryReader.ReadSingle();
                    Speaker_L_Min = _BinaryReader.ReadSingle();
                    Speaker_R_Max = _BinaryReader.ReadSingle();
                    Speaker_R_Min = _BinaryReader.ReadSingle();
                    Kita_Speaker_Volume = _BinaryReader.ReadSingle();

               

                    // PC_Gain is read as a float here, so it must stay a float in SaveSetting.
                    PC_Gain = _BinaryReader.ReadSingle();
                    Gfb = _BinaryReader.ReadSingle();
                    Gff = _BinaryReader.ReadSingle();
                    Lref = _BinaryReader.ReadSingle();
                    FFref = _BinaryReader.ReadSingle();
                    MIC_Device_ID = _BinaryReader.ReadString();

                    // Exactly 4 floats each. If the file ends earlier, ReadSingle throws and the
                    // fields already read stay changed.
                    for (i = 0; i < 4; i++)
                        GoldenTrim[i] = _BinaryReader.ReadSingle();

                    for (i = 0; i < 4; i++)
                        GoldenVrms[i] = _BinaryReader.ReadSingle();
                    // True only after every field has been read. A truncated file throws rather
                    // than returning false.
                    return true;
                }
            }
            else
                return false;

        }
        /// <summary>
        /// 儲存設定資料
        /// </summary>
        public void SaveSetting()
        {           
            // File.Create truncates any existing file. The whole file is rewritten from the
            // current field values, with no temporary copy.
            FileStream _FileStream = File.Create(System.Environment.CurrentDirectory +"\\" + FileName);
            // Ending the using block flushes the writer and closes the underlying FileStream.
            using (BinaryWriter _BinaryWriter = new BinaryWriter(_FileStream))
            {


                // One byte, because SN_Length is a byte. Changing its type would break ReadValue's
                // ReadByte.
                _BinaryWriter.Write(SN_Length);

                _BinaryWriter.Write(AI0_Max);
                _BinaryWriter.Write(AI0_Min);
                _BinaryWriter.Write(AI1_Max);
                _BinaryWriter.Write(AI1_Min);

                _BinaryWriter.Write(AI2_Max);
                _BinaryWriter.Write(AI2_Min);
                _BinaryWriter.Write(AI3_Max);
                _BinaryWriter.Write(AI3_Min);

                _BinaryWriter.Write(AI4_Max);
                _BinaryWriter.Write(AI4_Min);
                _BinaryWriter.Write(AI5_Max);
                _BinaryWriter.Write(AI5_Min);

                _BinaryWriter.Write(AI6_Max);
                _BinaryWriter.Write(AI6_Min);
                _BinaryWriter.Write(AI7_Max);
                _BinaryWriter.Write(AI7_Min);

                _BinaryWriter.Write(Current_Max);
                _BinaryWriter.Write(Current_Min);

                // Each string is written with a 7-bit-encoded length prefix. A null value throws
                // and leaves the file cut short.
                _BinaryWriter.Write(setManufacturerNmae);
                _BinaryWriter.Write(setProductName);
                _BinaryWriter.Write(setModelName);
                _BinaryWriter.Write(setHardwareVersion);
                // Written twice on purpose to keep the slot that ReadValue reads twice. Both sides
                // must change together.
                _BinaryWriter.Write(setFirmwareVersion);
                _BinaryWriter.Write(setFirmwareVersion);
                _BinaryWriter.Write(setAppBundleID);
                _BinaryWriter.Write(setEAProtocolID);
                // Eleven uint pairs, 4 bytes each, in the same region order that ReadValue
                // expects.
                _BinaryWriter.Write(Bootloader_BaseAddr);
                _BinaryWriter.Write(Bootloader_Size);
                _BinaryWriter.Write(BrandParams_BaseAddr);
                _BinaryWriter.Write(BrandParams_Size);
                _BinaryWriter.Write(WorkingParams_BaseAddr);
                _BinaryWriter.Write(WorkingParams_Size);
                _BinaryWriter.Write(PersistentSettings_BaseAddr);
                _BinaryWriter.Write(PersistentSettings_Size);
                _BinaryWriter.Write(App0Params_BaseAddr);
                _BinaryWriter.Write(App0Params_Size);
                _BinaryWriter.Write(App0FW_BaseAddr);
                _BinaryWriter.Write(App0FW_Size);
                _BinaryWriter.Write(App0Data_BaseAddr);
                _BinaryWriter.Write(App0Data_Size);
                _BinaryWriter.Write(App1Params_BaseAddr);
                _BinaryWriter.Write(App1Params_Size);
                _BinaryWriter.Write(App1FW_BaseAddr);
                _BinaryWriter.Write(App1FW_Size);
                _BinaryWriter.Write(App1Data_BaseAddr);
                _BinaryWriter.Write(App1Data_Size);

                _BinaryWriter.Write(PC_Speaker_Volume);
                _BinaryWriter.Write(FB_MIC_AMPLITUDE_L_MIN);
                _BinaryWriter.Write(FB_MIC_AMPLITUDE_L_MAX);
                _BinaryWriter.Write(FB_MIC_AMPLITUDE_R_MIN);
                _BinaryWriter.Write(FB_MIC_AMPLITUDE_R_MAX);

                _BinaryWriter.Write(FF_MIC_AMPLITUDE_L_MIN);
                _BinaryWriter.Write(FF_MIC_AMPLITUDE_L_MAX);
                _BinaryWriter.Write(FF_MIC_AMPLITUDE_R_MIN);
                _BinaryWriter.Write(FF_MIC_AMPLITUDE_R_MAX);

                _BinaryWriter.Write(MIC1_MIN);
                _BinaryWriter.Write(MIC1_MAX);
                _BinaryWriter.Write(MIC2_MIN);
                _BinaryWriter.Write(MIC2_MAX);

                // Both written as 4-byte ints.
                _BinaryWriter.Write(TSAFrequency);
                _BinaryWriter.Write(dBGain);

                // Raw bytes with no length prefix, so each array must be exactly 2 bytes long to
                // stay aligned with ReadBytes(2).
                _BinaryWriter.Write(key1);
                _BinaryWriter.Write(iv1);
                _BinaryWriter.Write(key2);
                _BinaryWriter.Write(iv2);

                _BinaryWriter.Write(BootloaderVer);     
                _BinaryWriter.Write(serialNumber);        
                _BinaryWriter.Write(CustomerPO);         
                _BinaryWriter.Write(Destination);         
                _BinaryWriter.Write(ShippingNO);           

                // Five single bytes, between the shipping strings and key3.
                _BinaryWriter.Write(Bootloader_Tick);
                _BinaryWriter.Write(Persistent_Tick);
                _BinaryWriter.Write(Application_Tick);
                _BinaryWriter.Write(Parameters_Tick);
                _BinaryWriter.Write(Data_Tick);

                _BinaryWriter.Write(key3);
                _BinaryWriter.Write(iv3);
   
                _BinaryWriter.Write(Bootloder_Path);        
                _BinaryWriter.Write(Persistent_Path);       
                _BinaryWriter.Write(Application_Path);      
                _BinaryWriter.Write(Parameters_Path);       
                _BinaryWriter.Write(Data_Path);

                _BinaryWriter.Write(Soundcheck_Path);       
                _BinaryWriter.Write(Application_Version);   
                _BinaryWriter.Write(Parameters_Version);   
                _BinaryWriter.Write(Data_Version);

                _BinaryWriter.Write(key4);
                _BinaryWriter.Write(iv4);

                _BinaryWriter.Write(Seriver_IP); 
                _BinaryWriter.Write(UserName); 
                _BinaryWriter.Write(Password);

                // Eight floats per array, so each array must hold at least 8 elements or the write
                // throws partway.
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(L_FF_Amplitude_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(L_FF_Amplitude_Max[i]);
              

                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(L_FB_Amplitude_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(L_FB_Amplitude_Max[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(R_FF_Amplitude_Min[i]);

                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(R_FF_Amplitude_Max[i]);

                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(R_FB_Amplitude_Min[i]);

                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(R_FB_Amplitude_Max[i]);
                //MIC Amplitude Min Value
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(MIC_1_Amplitude_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(MIC_1_Amplitude_Max[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(MIC_2_Amplitude_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(MIC_2_Amplitude_Max[i]);

                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(L_FF_THD_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(L_FF_THD_Max[i]);

                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(L_FB_THD_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(L_FB_THD_Max[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(R_FF_THD_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(R_FF_THD_Max[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(R_FB_THD_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(R_FB_THD_Max[i]);

                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(MIC_1_THD_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(MIC_1_THD_Max[i]);

                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(MIC_2_THD_Min[i]);
                for (i = 0; i < 8; i++)
                    _BinaryWriter.Write(MIC_2_THD_Max[i]);

                // Order L_Max, L_Min, R_Max, R_Min, Kita_Speaker_Volume, then PC_Gain, matching
                // ReadValue.
                _BinaryWriter.Write(Speaker_L_Max);
                _BinaryWriter.Write(Speaker_L_Min);
                _BinaryWriter.Write(Speaker_R_Max);
                _BinaryWriter.Write(Speaker_R_Min);
                _BinaryWriter.Write(Kita_Speaker_Volume);
                _BinaryWriter.Write(PC_Gain);

                // Four floats read back in the same order by ReadValue.
                _BinaryWriter.Write(Gfb);
                _BinaryWriter.Write(Gff);
                _BinaryWriter.Write(Lref);
                _BinaryWriter.Write(FFref);


                // A null value throws here, after most of the file has been written.
                _BinaryWriter.Write(MIC_Device_ID);


                // GoldenTrim goes before GoldenVrms, four floats each, and they end the file.
                for (i = 0; i < 4; i++)
                    _BinaryWriter.Write(GoldenTrim[i]);

                // Last write. Nothing follows, so ReadValue stops reading here as well.
                for (i = 0; i < 4; i++)
                    _BinaryWriter.Write(GoldenVrms[i]);
            }
           
        }


    }
}
