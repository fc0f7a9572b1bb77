/*
 * Holds the pass/fail limits and station settings for a PCBA test, and saves them as one binary
 * file in the current working directory. Both constructors fill every field with defaults through
 * _TestValue, so an instance is usable even when no file exists. ReadValue then overwrites the
 * fields from the file, and SaveSetting writes them back. The file has no header or field count,
 * so ReadValue and SaveSetting must list the same fields in the same order with the same types.
 * Adding, removing or reordering a field in one means changing the other, and files written before
 * the change will no longer line up.
 */
using System;
using System.IO;

namespace RenneVel
{
    public class PCBATestValue
    {
        /// <summary>
        /// AI0 through AI7 each hold a Max/Min pair; the default constructor sets each pair to 5.0
        /// and 0.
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
        public byte SN_Length;
        public int ITEver;
        public byte MIC_Vol; //%
        public byte SPK_Vol;//%
        public byte REC_TIME; //Sec
        public string TX_Version;
        public string RX_Version;
        public int RFChannel;
        public float Current_Max, Current_Min;
        /// <summary>
        /// Each focus array is read and written as exactly eight ints, so an array shorter than
        /// eight throws in ReadValue or SaveSetting, and elements past the eighth are neither saved
        /// nor loaded.
        /// </summary>
        public int[] focus0, focus1, focus2, focus3, focus4;
        public float Current1_Max, Current1_Min;
        public string USB_Version, DSP_Version, MCU_Version,BLE_Version;
        public string SYSTEM_AUDIO_Device;
        public string Personal_ID;
        public string Line;
        public string Fixture_ID;
        public string PN;

        /// <summary>
        /// A relative name, joined to Environment.CurrentDirectory with a backslash on every read
        /// and write, so the file location follows the process working directory.
        /// </summary>
        private string FileName;
        /// <summary>
        /// Loop index reused by the focus-array loops in ReadValue and SaveSetting.
        /// </summary>
        private int i;

        /// <summary>
        /// Uses the given file name, analog limits, SN length and ITEver; every other field gets
        /// the same defaults as the parameterless constructor.
        /// </summary>
        public PCBATestValue(string _FileName, float AI0_max, float AI0_min, float AI1_max, float AI1_min, float AI2_max, float AI2_min, float AI3_max, float AI3_min,
        float AI4_max, float AI4_min, float AI5_max, float AI5_min, float AI6_max, float AI6_min, float AI7_max, float AI7_min, byte _SN, int _itever)
        {
            FileName = _FileName;
            _TestValue(AI0_max, AI0_min, AI1_max, AI1_min, AI2_max, AI2_min, AI3_max, AI3_min,
        AI4_max, AI4_min, AI5_max, AI5_min, AI6_max, AI6_min, AI7_max, AI7_min, _SN, _itever);
        }

        /// <summary>
        /// Default file name and limits: every analog channel from 0 to 5.0, SN length 15 and
        /// ITEver 7725.
        /// </summary>
        public PCBATestValue()
        {
            FileName = "Gen2E_PCBA_Test_Value.dat";
            _TestValue(5.0f, 0.0f, 5.0f, 0, 5.0f, 0, 5.0f, 0, 5.0f, 0, 5.0f, 0, 5.0f, 0, 5.0f, 0, 15, 7725);
        }
        /// <summary>
        /// Sets every field, including the fixed defaults for volumes, versions, current limits and
        /// focus arrays that neither constructor takes as parameters; the focus arrays are
        /// allocated here because ReadValue fills them in place rather than replacing them.
        /// </summary>
        private void _TestValue(float AI0_max, float AI0_min, float AI1_max, float AI1_min, float AI2_max, float AI2_min, float AI3_max, float AI3_min,
        float AI4_max, float AI4_min, float AI5_max, float AI5_min, float AI6_max, float AI6_min, float AI7_max, float AI7_min, byte _SN, int _itever)
        {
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
            SN_Length = _SN;
            ITEver = _itever;
            SPK_Vol = 50;
            MIC_Vol = 50;
            REC_TIME = 5;
            TX_Version = "20";
            RX_Version = "20";
            RFChannel = 3;
            Current_Max = 300;
            Current_Min = 220;
            focus0 = new int[] { 910, 490, 100, 100, 100, 50, 200, 150 };
            focus1 = new int[] { 334, 166, 100, 100, 100, 50, 200, 150 };
            focus2 = new int[] { 1486, 166, 100, 100, 100, 50, 200, 150 };
            focus3 = new int[] { 334, 814, 100, 100, 100, 50, 200, 150 };
            focus4 = new int[] { 1486, 814, 100, 100, 100, 50, 200, 150 };
            Current1_Max = 45;
            Current1_Min = 25;
            USB_Version = "0028";
            DSP_Version = "0015";
            MCU_Version = "0020";
            BLE_Version = "0100";
            SYSTEM_AUDIO_Device = "";
            Personal_ID = "";
            Line = "";
            Fixture_ID = "";
            PN = "";
        }

        /// <summary>
        /// Returns false and leaves all fields unchanged when the file is missing; otherwise reads
        /// every field in SaveSetting's order and returns true. A file shorter than that layout
        /// makes BinaryReader throw instead of returning false, and fields read before that point
        /// keep their new values.
        /// </summary>
        public bool ReadValue()
        {

            if (File.Exists(Environment.CurrentDirectory + "\\" + FileName))
            {
                FileStream fs = File.OpenRead(Environment.CurrentDirectory + "\\" + FileName);
                // Disposing the reader also closes fs, which releases the file handle.
                using (BinaryReader br = new BinaryReader(fs))
                {
                    AI0_Max = br.ReadSingle();
                    AI0_Min = br.ReadSingle();
                    AI1_Max = br.ReadSingle();
                    AI1_Min = br.ReadSingle();
                    AI2_Max = br.ReadSingle();
                    AI2_Min = br.ReadSingle();
                    AI3_Max = br.ReadSingle();
                    AI3_Min = br.ReadSingle();
                    AI4_Max = br.ReadSingle();
                    AI4_Min = br.ReadSingle();
                    AI5_Max = br.ReadSingle();
                    AI5_Min = br.ReadSingle();
                    AI6_Max = br.ReadSingle();
                    AI6_Min = br.ReadSingle();
                    AI7_Max = br.ReadSingle();
                    AI7_Min = br.ReadSingle();
                    // SN_Length takes one byte and ITEver four, matching the Write overloads
                    // SaveSetting picks for a byte and an int.
                    SN_Length = br.ReadByte();
                    ITEver = br.ReadInt32();

                    MIC_Vol = br.ReadByte();
                    SPK_Vol = br.ReadByte();
                    REC_TIME = br.ReadByte();
                    // Strings are in BinaryWriter's length-prefixed format, so each one must be
                    // read back with ReadString, not as raw bytes.
                    TX_Version = br.ReadString();
                    RX_Version = br.ReadString();
                    RFChannel = br.ReadInt32();
                    Current_Max = br.ReadSingle();
                    Current_Min = br.ReadSingle();
                    // Five blocks of eight Int32 values, 5 × 8 × 4 = 160 bytes, in the order
                    // focus0 through focus4.
                    for (i = 0; i < 8; i++)
                        focus0[i] = br.ReadInt32();
                    for (i = 0; i < 8; i++)
                        focus1[i] = br.ReadInt32();
                    for (i = 0; i < 8; i++)
                        focus2[i] = br.ReadInt32();
                    for (i = 0; i < 8; i++)
                        focus3[i] = br.ReadInt32();
                    for (i = 0; i < 8; i++)
                        focus4[i] = br.ReadInt32();

                    Current1_Max = br.ReadSingle();
                    Current1_Min = br.ReadSingle();

                    USB_Version = br.ReadString();
                    DSP_Version = br.ReadString();
                    MCU_Version = br.ReadString();
                    BLE_Version = br.ReadString();
                    SYSTEM_AUDIO_Device = br.ReadString();
                    Personal_ID = br.ReadString();
                    Line = br.ReadString();
                    Fixture_ID = br.ReadString();
                    PN = br.ReadString();
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Creates or truncates the file and writes every field in the fixed order ReadValue
        /// expects. Each field's declared type picks the Write overload and so its size, so
        /// changing a field's type (say float to double) changes the file layout.
        /// </summary>
        public void SaveSetting()
        {
            FileStream fs = File.Create(Environment.CurrentDirectory + "\\" + FileName);
            using (BinaryWriter bw = new BinaryWriter(fs))
            {

                bw.Write(AI0_Max);
                bw.Write(AI0_Min);
                bw.Write(AI1_Max);
                bw.Write(AI1_Min);
                bw.Write(AI2_Max);
                bw.Write(AI2_Min);
                bw.Write(AI3_Max);
                bw.Write(AI3_Min);
                bw.Write(AI4_Max);
                bw.Write(AI4_Min);
                bw.Write(AI5_Max);
                bw.Write(AI5_Min);
                bw.Write(AI6_Max);
                bw.Write(AI6_Min);
                bw.Write(AI7_Max);
                bw.Write(AI7_Min);
                // The byte and int overloads write 1 and 4 bytes here, matching ReadByte and
                // ReadInt32.
                bw.Write(SN_Length);
                bw.Write(ITEver);

                bw.Write(MIC_Vol);
                bw.Write(SPK_Vol);
                bw.Write(REC_TIME);
                bw.Write(TX_Version);
                bw.Write(RX_Version);
                bw.Write(RFChannel);
                bw.Write(Current_Max);
                bw.Write(Current_Min);
                for (i = 0; i < 8; i++)
                    bw.Write(focus0[i]);
                for (i = 0; i < 8; i++)
                    bw.Write(focus1[i]);
                for (i = 0; i < 8; i++)
                    bw.Write(focus2[i]);
                for (i = 0; i < 8; i++)
                    bw.Write(focus3[i]);
                for (i = 0; i < 8; i++)
                    bw.Write(focus4[i]);
                bw.Write(Current1_Max);
                bw.Write(Current1_Min);
                bw.Write(USB_Version);
                bw.Write(DSP_Version);
                bw.Write(MCU_Version);
                bw.Write(BLE_Version);
                // BinaryWriter.Write(string) throws on null, so these fields must hold at least an
                // empty string, which _TestValue provides.
                bw.Write(SYSTEM_AUDIO_Device);
                bw.Write(Personal_ID);
                bw.Write(Line);
                bw.Write(Fixture_ID);
                bw.Write(PN);
                bw.Flush();
            }
        }
    }
}
