using System;
using System.Text;
using System.Windows.Forms;

namespace RenneVel
{
    public class RFTestValue
    {
        public byte SN_Length = 12;
        public string GPIB_PowerMetter1 = "GPIB::8::INSTR"; //new string
        public string GPIB_PowerMetter2 = "GPIB::9::INSTR"; //new string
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

        private string FileName;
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
        public RFTestValue()
        {
            FileName = "RF_Test_Value.dat";
            // The default constructor passes empty power meter strings, which replace the field
            // initialisers "GPIB::8::INSTR" and "GPIB::9::INSTR".
            _RFTestValue(12, "", "", false, -15, -30, -15, -30, 0, 1000);
        }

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

        /// <summary>
        /// Reads in the same order and with the same types that SaveSetting writes; the two must
        /// change together.
        /// </summary>
        public bool ReadValue()
        {
            if (System.IO.File.Exists(Environment.CurrentDirectory + "\\" + FileName))
            {
                System.IO.FileStream _FileStream = System.IO.File.OpenRead(Environment.CurrentDirectory + "\\" + FileName);
                using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_FileStream))
                {

                    SN_Length = _BinaryReader.ReadByte();
                    GPIB_PowerMetter1 = _BinaryReader.ReadString();//new string
                    GPIB_PowerMetter2 = _BinaryReader.ReadString();//new string
                    // The power meter strings and the bool sit between SN_Length and the floats; a
                    // file written without them misaligns every later field.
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
        /// The casts fix each field's width on disk: byte, string, bool, float×4, uint, int,
        /// byte×3, then doubles.
        /// </summary>
        public void SaveSetting()
        {
            System.IO.FileStream _FileStream = System.IO.File.Create(Environment.CurrentDirectory + "\\" + FileName);
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_FileStream))
            {

                // File.Create truncates first, so an exception partway through leaves a file that
                // ReadValue cannot fully read.
                _BinaryWriter.Write((byte)SN_Length);
                _BinaryWriter.Write((string)GPIB_PowerMetter1);//new string
                _BinaryWriter.Write((string)GPIB_PowerMetter2);//new string
                _BinaryWriter.Write((bool)TwoPowerMetter);//new bool

                _BinaryWriter.Write((float)RF_0_Max);
                _BinaryWriter.Write((float)RF_0_Min);
                _BinaryWriter.Write((float)RF_1_Max);
                _BinaryWriter.Write((float)RF_1_Min);
                _BinaryWriter.Write((uint)USB_Device_ID);
                _BinaryWriter.Write((int)RF_Power_Wait_mTime);

                //RF TX Test CW mode
                _BinaryWriter.Write((byte)Low_Band);
                _BinaryWriter.Write((byte)Mid_Band);
                _BinaryWriter.Write((byte)High_Band);

                _BinaryWriter.Write((double)ppm);

                //E3/E5 zero binning RF spec
                _BinaryWriter.Write((double)LF0_Min);
                _BinaryWriter.Write((double)LF0_Max);
                _BinaryWriter.Write((double)LF1_Min);
                _BinaryWriter.Write((double)LF1_Max);

                _BinaryWriter.Write((double)MF0_Min);
                _BinaryWriter.Write((double)MF0_Max);
                _BinaryWriter.Write((double)MF1_Min);
                _BinaryWriter.Write((double)MF1_Max);

                _BinaryWriter.Write((double)HF0_Min);
                _BinaryWriter.Write((double)HF0_Max);
                _BinaryWriter.Write((double)HF1_Min);
                _BinaryWriter.Write((double)HF1_Max);

                _BinaryWriter.Flush();
            }
        }
    }
    public class SaveResult
    {
        #region Property
        /// <summary>
        /// Test item
        /// </summary>
        public string Item { set; get; }
        /// <summary>
        /// Content show at PG .
        /// </summary>
        public string Content { set; get; }
        /// <summary>
        /// Save log file location.
        /// </summary>
        public string FilePath { set; get; }
        /// <summary>
        /// Test start time.
        /// </summary>
        public DateTime StartTime { set; get; }
        /// <summary>
        /// Error code, 0 : success.
        /// </summary>
        private ERRCODE _errorno;
        public ERRCODE Error_Code
        {
            get { return _errorno; }
            set { _errorno = value; }
        }
        #endregion

        public SaveResult()
        {
            Item = "";
            Content = "";
            FilePath = "";
            // StartTime defaults to construction time; set it before the test if the test begins
            // later.
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Appends one entry to FilePath; any IO error is swallowed and reported only as false.
        /// </summary>
        public bool WriteLogfile()
        {
            string strLogMsg = "[Test Item] : " + Item + Environment.NewLine;
            strLogMsg += "Start:\t" + StartTime.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine;
            if (Content != "")
            {
                strLogMsg += Content + Environment.NewLine;
            }

            // Writes the enum's name, or its number when the value has no name.
            strLogMsg += Error_Code + Environment.NewLine;

            if (Error_Code == ERRCODE.NOERR)
            {
                // PASS ends with a literal "\r\n" while FAIL uses Environment.NewLine; the two are
                // the same on Windows.
                strLogMsg += "PASS" + "\r\n";
            }
            else strLogMsg += "FAIL" + Environment.NewLine;

            strLogMsg += "End:\t" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            try
            {
                // Entries in an existing file are separated by a blank line; a new file begins
                // directly with the entry.
                if (System.IO.File.Exists(FilePath))
                {
                    strLogMsg = Environment.NewLine + Environment.NewLine + strLogMsg;
                }
                // The writer is not disposed when Write throws, so the file can stay locked until
                // finalisation.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(FilePath, true, System.Text.Encoding.UTF8);
                sw.Write(strLogMsg);
                sw.Flush();
                sw.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
