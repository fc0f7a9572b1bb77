/*
 * Holds RF test settings (serial length, power-meter GPIB resource names, power limits, USB device
 * ID, a wait time, three band numbers, a ppm value and per-band min/max limits) and persists them
 * to a binary file in the current directory. Both constructors go through _RFTestValue, which
 * applies the values the caller chose and resets everything else to fixed defaults. ReadValue and
 * SaveSetting then load and store every one of these fields in a single fixed order and width.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace RenneVel
{
    public class RFTestValue
    {
        public byte SN_Length = 12;
        /// <summary>
        /// Both constructors overwrite the two GPIB names through _RFTestValue, so these
        /// initializers never survive construction. The parameterless constructor sets both to
        /// empty strings.
        /// </summary>
        public string GPIB_PowerMetter1 = "GPIB::8::INSTR"; //new string
        public string GPIB_PowerMetter2 = "GPIB::9::INSTR"; //new string
        /// <summary>
        /// This field has no initializer, but _RFTestValue assigns it on every construction.
        /// </summary>
        public bool TwoPowerMetter; //new bool

        public float RF_0_Max = -15;
        public float RF_0_Min = -30;
        public float RF_1_Max = -15;
        public float RF_1_Min = -30;
        public uint USB_Device_ID = 0;
        public int RF_Power_Wait_mTime = 1000;

        //RF TX Test CW mode
        public byte Low_Band = 3;
        public byte Mid_Band = 20;
        public byte High_Band = 38;

        /// <summary>
        /// Stored as an 8-byte double, between the three band bytes and the limit pairs.
        /// </summary>
        public double ppm = 15;

        //E3/E5 zero binning RF spec
        public double LF0_Min = -20;
        public double LF0_Max = -5;
        public double LF1_Min = -20;
        public double LF1_Max = -5;

        public double MF0_Min = -20;
        public double MF0_Max = -5;
        public double MF1_Min = -20;
        public double MF1_Max = -5;

        public double HF0_Min = -20;
        public double HF0_Max = -5;
        public double HF1_Min = -20;
        public double HF1_Max = -5;

        /// <summary>
        /// This name is joined to Environment.CurrentDirectory, so the file's location follows the
        /// working directory.
        /// </summary>
        private string FileName;
        /// <summary>
        /// Keeps _FileName and forwards every other argument unchanged. The band numbers, ppm and
        /// limits always start at their fixed defaults.
        /// </summary>
        public RFTestValue(string _FileName
                , byte _SN_Length
                , string _GPIB_PowerMetter1
                , string _GPIB_PowerMetter2
                , bool _TwoPowerMetter
                , float _RF_0_Max
                , float _RF_0_Min
                , float _RF_1_Max
                , float _RF_1_Min
                , uint _USB_Device_ID
                , int _RF_Power_Wait_mTime
                )
        {
            FileName = _FileName;
            _RFTestValue(_SN_Length
                    , _GPIB_PowerMetter1
                    , _GPIB_PowerMetter2
                    , _TwoPowerMetter
                    , _RF_0_Max
                    , _RF_0_Min
                    , _RF_1_Max
                    , _RF_1_Min
                    , _USB_Device_ID
                    , _RF_Power_Wait_mTime
                    );
        }
        /// <summary>
        /// Uses RF_Test_Value.dat with SN length 12, empty GPIB names, a single power meter, limits
        /// of -15 and -30 for both paths, USB ID 0 and a wait of 1000.
        /// </summary>
        public RFTestValue()
        {
            FileName = "RF_Test_Value.dat";
            _RFTestValue(12, "", "", false, -15, -30, -15, -30, 0, 1000);
        }

        /// <summary>
        /// Takes its values in the same order as the public constructor's parameters that follow
        /// the file name.
        /// </summary>
        private void _RFTestValue(byte _SN_Length
                , string _GPIB_PowerMetter1
                , string _GPIB_PowerMetter2
                , bool _TwoPowerMetter
                , float _RF_0_Max
                , float _RF_0_Min
                , float _RF_1_Max
                , float _RF_1_Min
                , uint _USB_Device_ID
                , int _RF_Power_Wait_mTime
            )
        {
            SN_Length = _SN_Length;
            GPIB_PowerMetter1 = _GPIB_PowerMetter1;  //new string
            GPIB_PowerMetter2 = _GPIB_PowerMetter2;  //new string
            TwoPowerMetter = _TwoPowerMetter; //new bool

            RF_0_Max = _RF_0_Max;
            RF_0_Min = _RF_0_Min;
            RF_1_Max = _RF_1_Max;
            RF_1_Min = _RF_1_Min;
            USB_Device_ID = _USB_Device_ID;
            RF_Power_Wait_mTime = _RF_Power_Wait_mTime;

            //RF TX Test CW mode
            Low_Band = 3;
            Mid_Band = 20;
            High_Band = 38;

            ppm = 15;

            //E3/E5 zero binning RF spec
            LF0_Min = -20;
            LF0_Max = -5;
            LF1_Min = -20;
            LF1_Max = -5;

            MF0_Min = -20;
            MF0_Max = -5;
            MF1_Min = -20;
            MF1_Max = -5;

            HF0_Min = -20;
            HF0_Max = -5;
            HF1_Min = -20;
            HF1_Max = -5;
        }

        public bool ReadValue()
        {
            // If the file is missing, this returns false and changes nothing. A file shorter than
            // the full layout throws EndOfStreamException after some fields have already been
            // replaced.
            if (System.IO.File.Exists(Environment.CurrentDirectory + "\\" + FileName))
            {
                System.IO.FileStream _FileStream = System.IO.File.OpenRead(Environment.CurrentDirectory + "\\" + FileName);
                using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_FileStream))
                {

                    SN_Length = _BinaryReader.ReadByte();
                    GPIB_PowerMetter1 = _BinaryReader.ReadString();//new string
                    GPIB_PowerMetter2 = _BinaryReader.ReadString();//new string
                    // ReadBoolean consumes one byte, matching Write(bool). The GPIB names before
                    // it are length-prefixed, so the offset of every later field depends on their
                    // lengths.
                    TwoPowerMetter = _BinaryReader.ReadBoolean();//new bool

                    RF_0_Max = _BinaryReader.ReadSingle();
                    RF_0_Min = _BinaryReader.ReadSingle();
                    RF_1_Max = _BinaryReader.ReadSingle();
                    RF_1_Min = _BinaryReader.ReadSingle();
                    USB_Device_ID = _BinaryReader.ReadUInt32();
                    RF_Power_Wait_mTime = _BinaryReader.ReadInt32();

                    //RF TX Test CW mode
                    Low_Band = _BinaryReader.ReadByte();
                    Mid_Band = _BinaryReader.ReadByte();
                    High_Band = _BinaryReader.ReadByte();

                    // ppm and all twelve limits are 8-byte doubles, matching the double fields
                    // that SaveSetting writes.
                    ppm = _BinaryReader.ReadDouble();

                    //E3/E5 zero binning RF spec
                    LF0_Min = _BinaryReader.ReadDouble();
                    LF0_Max = _BinaryReader.ReadDouble();
                    LF1_Min = _BinaryReader.ReadDouble();
                    LF1_Max = _BinaryReader.ReadDouble();

                    MF0_Min = _BinaryReader.ReadDouble();
                    MF0_Max = _BinaryReader.ReadDouble();
                    MF1_Min = _BinaryReader.ReadDouble();
                    MF1_Max = _BinaryReader.ReadDouble();

                    HF0_Min = _BinaryReader.ReadDouble();
                    HF0_Max = _BinaryReader.ReadDouble();
                    HF1_Min = _BinaryReader.ReadDouble();
                    HF1_Max = _BinaryReader.ReadDouble();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Each field's width on disk follows its declared type: byte, string×2, bool, float×4,
        /// uint, int, byte×3, then doubles.
        /// </summary>
        public void SaveSetting()
        {
            // File.Create empties any existing file first, so an interrupted write leaves a short
            // file that ReadValue cannot read to the end.
            System.IO.FileStream _FileStream = System.IO.File.Create(Environment.CurrentDirectory + "\\" + FileName);
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_FileStream))
            {

                _BinaryWriter.Write(SN_Length);
                _BinaryWriter.Write(GPIB_PowerMetter1);//new string
                _BinaryWriter.Write(GPIB_PowerMetter2);//new string
                _BinaryWriter.Write(TwoPowerMetter);//new bool

                _BinaryWriter.Write(RF_0_Max);
                _BinaryWriter.Write(RF_0_Min);
                _BinaryWriter.Write(RF_1_Max);
                _BinaryWriter.Write(RF_1_Min);
                _BinaryWriter.Write(USB_Device_ID);
                _BinaryWriter.Write(RF_Power_Wait_mTime);

                //RF TX Test CW mode
                _BinaryWriter.Write(Low_Band);
                _BinaryWriter.Write(Mid_Band);
                _BinaryWriter.Write(High_Band);

                _BinaryWriter.Write(ppm);

                //E3/E5 zero binning RF spec
                _BinaryWriter.Write(LF0_Min);
                _BinaryWriter.Write(LF0_Max);
                _BinaryWriter.Write(LF1_Min);
                _BinaryWriter.Write(LF1_Max);

                _BinaryWriter.Write(MF0_Min);
                _BinaryWriter.Write(MF0_Max);
                _BinaryWriter.Write(MF1_Min);
                _BinaryWriter.Write(MF1_Max);

                _BinaryWriter.Write(HF0_Min);
                _BinaryWriter.Write(HF0_Max);
                _BinaryWriter.Write(HF1_Min);
                _BinaryWriter.Write(HF1_Max);

                // Disposing the writer at the end of the using block also closes _FileStream.
                _BinaryWriter.Flush();
            }
        }
    }
}
