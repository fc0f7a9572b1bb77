/*
 * Drives a device through a command server over TCP. Each command is formatted as ASCII, sent
 * zero-terminated on a new TcpClient to port 8377 of this machine's first IPv4 address, and
 * answered by one reply. Replies carry values as hex text, which is decoded into strings, dotted
 * versions, status digits or floats. Macro_Program_Image gets flash privileges before it writes
 * and commits an image, and the calibration routines chain TrimSetting, TSAMeasure, ReadTSA and
 * trim writes. Most calls share receiveBuffer, receiveLen, errorMessage and HWVersion, so each
 * reply replaces the last.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Threading;
using RenneVel;
using System.Security.Cryptography;
using NationalInstruments.DAQmx;
using System.IO;
using System.Windows.Forms;


namespace LAM2Common
{
    /// <summary>
    /// Holds one server endpoint and one shared reply buffer per instance. A device address is
    /// built with the parameter number in the top byte and a 24-bit offset below it, so parameter
    /// 0x13 at offset zero becomes 0x13000000; flashCommit builds its address the same way.
    /// </summary>
    public class LAM2
    {
        //////////////////////////////////////////////////////////////
        //////////////////   LAM2  definitions  //////////////////////
        //////////////////////////////////////////////////////////////

        // mode definitions
        public enum Model_ID : byte
        {
            None = 0,
            /// <summary>
            /// Direct_Get and Sys_Direct_Read format these values with "X", which gives two hex
            /// digits for a byte-based enum, so Bootloader is written "41". The literal command
            /// strings elsewhere use the same numbers, 0x40 and 0x41.
            /// </summary>
            Application = 0x40,
            Bootloader = 0x41
        }

        /// <summary>
        /// A member without an initializer takes the previous value plus one, which is how these
        /// line up with the literal parameters in the commands. For example, accHWVersion is 17
        /// (0x11), accSerialNumber 22 (0x16), diagGainTrimSelect 94 (0x5e), flashAccessStatus 114
        /// (0x72) and flashCommit 121 (0x79).
        /// </summary>
        public enum ParameterID : byte
        {
            x890HWVersion = 1,
            x890FWVersion,
            x890SerialNumber,
            x890ModelName,
            x890MfgFlashStatus,
            x890MfgFlashDI,
            x890MfgFlashDO,

            accHWVersion = 17,
            accFWVerison,
            accManufacturer,
            accProductName,
            accModelName,
            accSerialNumber,
            accEAProtocolName,
            accPreferredAppBundleIdentifier,
            accRequestAppLaunch,
            accAuthStatus,
            accCommitConfigParams = 31,

            /// <summary>
            /// Counts up from 49 (0x31), so diagDVMChannel and diagDVMRead are 0x31 and 0x32, the
            /// pair Check_Button sets and reads. The explicit jumps at 65, 67 and 73 give
            /// diagADCPreAmpGain 0x45 and diagHPEnable 0x4d.
            /// </summary>
            diagDVMChannel = 49,
            diagDVMRead,
            diagGPIOSelect,
            diagGPIOPinCfg,
            diagGPIOValue,
            diagEnableClockOutput,
            diagI2CClockRate,
            diagI2CSetSlaveAddress,
            diagI2CRead,
            diagI2CWrite,
            diagMBXCVRForce,
            diagVDDAuxAdj,
            diagJTAGOverride,
            diagMBCMState,
            diagAudioSourceSelect = 65,
            diagVoiceSourceSelect = 67,
            diagADCEnableMask,
            diagADCPreAmpGain,
            diagVoiceDSPGain,
            diagVoiceDSPVolume,
            diagAudioStreamStatus = 73,
            diagVoiceStreamStatus,
            diagAudioDSPDisable,
            diagHPMode,
            diagHPEnable,
            diagHPVolume,

            diagTSFrequency = 81,
            diagTSAMeasure = 83,
            diagTSAResults,

            diagANCEnable = 92,
            diagGainTrimCommit,
            diagGainTrimSelect,
            diagGainTrimValue,

            /// <summary>
            /// Runs on through flashErase at 118 (0x76, the parameter Erase_Flash sets),
            /// flashCommit at 121 and flashLock at 122. It then restarts at 125, which makes
            /// X890BootControl 126 (0x7e), the parameter EnableApp and bootJumpToApplication set.
            /// </summary>
            flashAccessStatus = 114,
            flashAccessChallenge,
            flashAccessResponse,
            flashRead,
            flashErase,
            flashWrite,
            flashVerify,
            flashCommit,
            flashLock,
            flashControl = 125,
            X890BootControl,
            X890Reset,
            // AppleBootStrapCommands from URL of iOS Accessory Interface Specification
            AuthStatus = 0x22,
            AuthChallenge,
            AuthResponse,
            JumpToBootloader,
            JumpToApplication = 0x2A,
            // Command need not to be in the table
            ImageType = 0x20
        }

        /// <summary>
        /// SetHP_OutputEnable casts these to byte, so BothOff through BothOn are sent as 0 to 3.
        /// </summary>
        public enum HP_Output : byte
        {
            BothOff,
            Left,
            Right,
            BothOn
        }
        /// <summary>
        /// SetAudioSource sends the member's number in decimal: Lightning 0, USB 1, ADC_LOOPBACK 2.
        /// </summary>
        public enum AudioSource : byte
        {
            Lightning,
            USB,
            ADC_LOOPBACK,
        }

        /// <summary>
        /// Bootloader, WorkingParameter and Persistent take the path in Macro_Program_Image that
        /// writes the image and returns true without a commit.
        /// </summary>
        public enum Flash_Sector : byte
        {
            Bootloader,
            WorkingParameter,
            Persistent,
            App0Firmware,
            App0Parameter,
            App0Data
        }

        /// <summary>
        /// Runs a challenge and response with the 0x40 side. The key is the low byte of the sum of
        /// the bytes read from 0x16000000 up to the first zero. Each of the 16 challenge bytes is
        /// XORed with that key and written to 0x24000000. The result is true only when the status
        /// value then ends in the digit '1'.
        /// </summary>
        bool Host_Authentication()
        {
            byte[] receiveBuf = new byte[641];
            int len = 0;

            // A status reply is 11 characters, the form Get_Version_Data decodes. Any other
            // length, including 0 after a failed send, ends the exchange.
            Cmd_Set("direct.param.get 0x40 0x22", ref receiveBuf, ref len);
            if (len != 11)
                return false;

            if (!Cmd_Set("sys.direct.read 0x40 0x16000000 128", ref receiveBuf, ref len))
                return false;
            // The last reply byte is dropped before splitting, and removing "0x" leaves tokens
            // such as "41 42 00". That example sums to 0x83, which becomes resp.
            string str = Encoding.UTF8.GetString(receiveBuf, 0, len - 1);
            str = str.Replace("0x", "");
            string[] arr = str.Split(' ');

            // len is reused as the running sum; only its low 8 bits survive the cast into resp.
            len = 0;
            foreach (string val in arr)
            {
                if (val == "00") break;
                len += Convert.ToInt32(val,16);
            }

            byte resp = (byte)(len & 0xff);

            if (!Cmd_Set("sys.direct.read 0x40 0x23000000 16", ref receiveBuf, ref len))
                return false;
            str = Encoding.UTF8.GetString(receiveBuf, 0, len - 1);

            // Sixteen values at five characters each ("0xHH ") make 80. The decoding below relies
            // on that layout and reads byte k from the hex digits at positions 5k+2 and 5k+3.
            if (len != 80)
                return false;

            // Decoding in place works in this order because entry k lies below every character
            // position still to be read, the lowest of which is 5k+2.
            receiveBuf[0] = (byte)((Hex_to_Binary(receiveBuf[2]) * 16 + Hex_to_Binary(receiveBuf[3])) ^ resp);
            receiveBuf[1] = (byte)((Hex_to_Binary(receiveBuf[7]) * 16 + Hex_to_Binary(receiveBuf[8])) ^ resp);
            receiveBuf[2] = (byte)((Hex_to_Binary(receiveBuf[12]) * 16 + Hex_to_Binary(receiveBuf[13])) ^ resp);
            receiveBuf[3] = (byte)((Hex_to_Binary(receiveBuf[17]) * 16 + Hex_to_Binary(receiveBuf[18])) ^ resp);
            receiveBuf[4] = (byte)((Hex_to_Binary(receiveBuf[22]) * 16 + Hex_to_Binary(receiveBuf[23])) ^ resp);
            receiveBuf[5] = (byte)((Hex_to_Binary(receiveBuf[27]) * 16 + Hex_to_Binary(receiveBuf[28])) ^ resp);
            receiveBuf[6] = (byte)((Hex_to_Binary(receiveBuf[32]) * 16 + Hex_to_Binary(receiveBuf[33])) ^ resp);
            receiveBuf[7] = (byte)((Hex_to_Binary(receiveBuf[37]) * 16 + Hex_to_Binary(receiveBuf[38])) ^ resp);
            receiveBuf[8] = (byte)((Hex_to_Binary(receiveBuf[42]) * 16 + Hex_to_Binary(receiveBuf[43])) ^ resp);
            receiveBuf[9] = (byte)((Hex_to_Binary(receiveBuf[47]) * 16 + Hex_to_Binary(receiveBuf[48])) ^ resp);
            receiveBuf[10] = (byte)((Hex_to_Binary(receiveBuf[52]) * 16 + Hex_to_Binary(receiveBuf[53])) ^ resp);
            receiveBuf[11] = (byte)((Hex_to_Binary(receiveBuf[57]) * 16 + Hex_to_Binary(receiveBuf[58])) ^ resp);
            receiveBuf[12] = (byte)((Hex_to_Binary(receiveBuf[62]) * 16 + Hex_to_Binary(receiveBuf[63])) ^ resp);
            receiveBuf[13] = (byte)((Hex_to_Binary(receiveBuf[67]) * 16 + Hex_to_Binary(receiveBuf[68])) ^ resp);
            receiveBuf[14] = (byte)((Hex_to_Binary(receiveBuf[72]) * 16 + Hex_to_Binary(receiveBuf[73])) ^ resp);
            receiveBuf[15] = (byte)((Hex_to_Binary(receiveBuf[77]) * 16 + Hex_to_Binary(receiveBuf[78])) ^ resp);

            // The response is sent as sixteen "0x{0:X} " values without zero padding, so a byte
            // 0x0A goes out as "0xA".
            str = "sys.direct.write 0x40 0x24000000 ";

            for (len = 0; len < 16; len++)
                str += String.Format("0x{0:X} ", receiveBuf[len]);

            // The reply to the write is not checked; the status read that follows decides the
            // result.
            Cmd_Set(str, ref receiveBuf, ref len);
            if (!Cmd_Set("direct.param.get 0x40 0x22", ref receiveBuf, ref len))
                return false;

            if (receiveBuf[9] == '1')
                return true;
            return false;
        }

        /// <summary>
        /// The same exchange as Host_Authentication, against 0x41: status 0x72, key source
        /// 0x03000000, challenge 0x73000000 and response 0x74000000. Get_Flash_Privileges performs
        /// this exchange too, through flashAccessChallenge, getResponse and flashAccessResponse.
        /// </summary>
        bool Flash_Authentication()
        {
            byte[] receiveBuf = new byte[641];
            int len = 0;

            Cmd_Set("direct.param.get 0x41 0x72", ref receiveBuf, ref len);
            if (len != 11)
                return false;

            if (!Cmd_Set("sys.direct.read 0x41 0x03000000 128", ref receiveBuf, ref len))
                return false;
            string str = Encoding.UTF8.GetString(receiveBuf, 0, len - 1);
            str = str.Replace("0x", "");
            string[] arr = str.Split(' ');
            len = 0;
            foreach (string val in arr)
            {
                if (val == "00") break;
                len += Convert.ToInt32(val, 16);
            }

            byte resp = (byte)(len & 0xff);

            if (!Cmd_Set("sys.direct.read 0x41 0x73000000 16", ref receiveBuf, ref len))
                return false;
            str = Encoding.UTF8.GetString(receiveBuf, 0, len - 1);

            if (len != 80)
                return false;

            receiveBuf[0] = (byte)((Hex_to_Binary(receiveBuf[2]) * 16 + Hex_to_Binary(receiveBuf[3])) ^ resp);
            receiveBuf[1] = (byte)((Hex_to_Binary(receiveBuf[7]) * 16 + Hex_to_Binary(receiveBuf[8])) ^ resp);
            receiveBuf[2] = (byte)((Hex_to_Binary(receiveBuf[12]) * 16 + Hex_to_Binary(receiveBuf[13])) ^ resp);
            receiveBuf[3] = (byte)((Hex_to_Binary(receiveBuf[17]) * 16 + Hex_to_Binary(receiveBuf[18])) ^ resp);
            receiveBuf[4] = (byte)((Hex_to_Binary(receiveBuf[22]) * 16 + Hex_to_Binary(receiveBuf[23])) ^ resp);
            receiveBuf[5] = (byte)((Hex_to_Binary(receiveBuf[27]) * 16 + Hex_to_Binary(receiveBuf[28])) ^ resp);
            receiveBuf[6] = (byte)((Hex_to_Binary(receiveBuf[32]) * 16 + Hex_to_Binary(receiveBuf[33])) ^ resp);
            receiveBuf[7] = (byte)((Hex_to_Binary(receiveBuf[37]) * 16 + Hex_to_Binary(receiveBuf[38])) ^ resp);
            receiveBuf[8] = (byte)((Hex_to_Binary(receiveBuf[42]) * 16 + Hex_to_Binary(receiveBuf[43])) ^ resp);
            receiveBuf[9] = (byte)((Hex_to_Binary(receiveBuf[47]) * 16 + Hex_to_Binary(receiveBuf[48])) ^ resp);
            receiveBuf[10] = (byte)((Hex_to_Binary(receiveBuf[52]) * 16 + Hex_to_Binary(receiveBuf[53])) ^ resp);
            receiveBuf[11] = (byte)((Hex_to_Binary(receiveBuf[57]) * 16 + Hex_to_Binary(receiveBuf[58])) ^ resp);
            receiveBuf[12] = (byte)((Hex_to_Binary(receiveBuf[62]) * 16 + Hex_to_Binary(receiveBuf[63])) ^ resp);
            receiveBuf[13] = (byte)((Hex_to_Binary(receiveBuf[67]) * 16 + Hex_to_Binary(receiveBuf[68])) ^ resp);
            receiveBuf[14] = (byte)((Hex_to_Binary(receiveBuf[72]) * 16 + Hex_to_Binary(receiveBuf[73])) ^ resp);
            receiveBuf[15] = (byte)((Hex_to_Binary(receiveBuf[77]) * 16 + Hex_to_Binary(receiveBuf[78])) ^ resp);

            str = "sys.direct.write 0x41 0x74000000 ";

            for (len = 0; len < 16; len++)
                str += String.Format("0x{0:X} ", receiveBuf[len]);

            Cmd_Set(str, ref receiveBuf, ref len);
            if (!Cmd_Set("direct.param.get 0x41 0x72", ref receiveBuf, ref len))
                return false;

            if (receiveBuf[9] == '1')
                return true;
            return false;
        }


        /// <summary>
        /// The server is looked up on this machine: the first address whose family is InterNetwork
        /// (IPv4) becomes serverIP, and the port is fixed at 8377. receiveBuffer is 256 bytes,
        /// which caps every reply read into the shared fields.
        /// </summary>
        public LAM2()
        {
            serverIP = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(IP => IP.AddressFamily.ToString().Equals("InterNetwork")).ToString(); //取得IP位址
            serverPort = 8377;
            HWVersion = new byte[4];

            receiveLen = 0;
            receiveBuffer = new byte[256];
            serialNumber = "";

        }

        // variables
        public string modelCode;
        public string destinationMark;       
        public string factoryDivision;
        public string yearOfManufacture;
        public string monthOfManufacture;
        public int serialNo;
        /// <summary>
        /// Set to 0 at the start of each send, so it stays 0 after a failed connection, and the
        /// readers treat that as an error.
        /// </summary>
        public int receiveLen;
        /// <summary>
        /// Shared by the property accessors and many commands; the next call that passes these
        /// fields overwrites it.
        /// </summary>
        public byte[] receiveBuffer;
        /// <summary>
        /// ID returns this value; the constructor sets it to an empty string.
        /// </summary>
        string serialNumber;
        string serverIP;
        int serverPort;
        /// <summary>
        /// Cleared by each send, then set to the exception text on a socket or I/O failure, or to
        /// an ERRCODE name by the parsing helpers.
        /// </summary>
        string errorMessage;
        /// <summary>
        /// Holds the four bytes from the last version read by either Get_Version_Data overload, or
        /// zeros after a failed one.
        /// </summary>
        byte[] HWVersion;
        ////////////////////////////////////////////////////////////////////
        ///////// Public APIs 
        //////////////////////////////////////////////////////////////////// 
        public bool Connected
        {
            // Each read opens and closes a new connection, so it costs a round trip and rewrites
            // errorMessage.
            get
            {
                return connectAVserver();
            }

        }

        /// <summary>
        /// Succeeds when a TcpClient can be constructed to serverIP:serverPort; no command is sent.
        /// Only SocketException is caught here, so other exceptions reach the caller.
        /// </summary>
        private bool connectAVserver()
        {

            errorMessage = ""; //清除錯誤訊息

            try
            {
                TcpClient AVclient = new TcpClient(serverIP, serverPort);
                if (!AVclient.Connected)
                {
                    return false;
                }

                AVclient.ReceiveTimeout = 3000;
                AVclient.Close();
                return true;
            }
            catch (SocketException socketEx)
            {
                errorMessage = socketEx.ToString(); //記錄錯誤訊息
                return false;
            }

        }


        /// <summary>
        /// Each read sends one or two commands through execMode; the result is not cached.
        /// </summary>
        public byte Mode //jump_to_boot
        {
            get
            {
                return execMode;
            }
        }

        /// <summary>
        /// Reads one byte at 0x20000000 on 0x40. A 5-character reply such as "0x01" plus one
        /// trailing byte yields the digit at index 3 minus '0', here 1. Otherwise a
        /// "sys.flash.read" that returns 5 characters yields 0x16. Anything else, including a
        /// failed send, yields 0xff. bootJumpToBootloader switches on 0, 1 and 0x16.
        /// </summary>
        private byte execMode
        {
            get
            {
                if (!Cmd_Set("sys.direct.read 0x40 0x20000000 1", ref receiveBuffer, ref receiveLen))
                    return 0xff;
                if (receiveLen == 5)
                    return (byte)(receiveBuffer[3] - '0');
                if ((!Cmd_Set("sys.flash.read", ref receiveBuffer, ref receiveLen)))
                    return 0xff;

                if (receiveLen == 5)
                    return 0x16;
                return 0xff;

            }

        }
        public string ID
        {
            get
            {
                return serialNumber;
            }
        }



        /// <summary>
        /// The getter decodes up to 32 bytes from 0x04000000 into text ending at the first zero.
        /// The setter writes the value's ASCII bytes followed by 0x00; an empty value sends
        /// nothing.
        /// </summary>
        public string x890AModelName
        {
            get
            {
                return Get_FW_String_Data("sys.direct.read 0x41 0x04000000 32", ERRCODE.ERR_Get_lam2Name);
            }
            set
            {
                Set_Software_Data("sys.direct.write 0x41 0x04000000", value, false);
            }
        }

        /// <summary>
        /// 0x03000000 is also where Flash_Authentication and Get_Flash_Privileges sum bytes for
        /// their key, so writing a new serial number changes the XOR key they compute.
        /// </summary>
        public string x890ASerialNumber
        {
            get
            {
                return Get_FW_String_Data("sys.direct.read 0x41 0x03000000 32", ERRCODE.ERR_Get_lam2SerialNumber);
            }
            set
            {
                Set_Software_Data("sys.direct.write 0x41 0x03000000", value, false);
            }
        }

        /// <summary>
        /// The getter returns bytes 1 to 3 of the 32-bit value as "a.b.c" and drops the top byte.
        /// The setter sends " 0x00" plus two hex digits per dotted field, so "1.2.3" becomes
        /// "direct.param.set 0x41 0x01 0x00010203", which reads back as "1.2.3".
        /// </summary>
        public string x890AHWVersion
        {
            get
            {
                return Get_Version_Data("direct.param.get 0x41 0x01", ERRCODE.ERR_Get_lam2HWVersion);
            }
            set
            {
                Set_Software_Data("direct.param.set 0x41 0x01", value, true);

            }

        }

        public string x890AFWVersion
        {
            get
            {
                return Get_Version_Data("direct.param.get 0x41 0x02", ERRCODE.ERR_Get_lam2FWVersion);
            }
            set
            {
                Set_Software_Data("direct.param.set 0x41 0x02", value, true);
            }

        }

        /// <summary>
        /// Same string pattern at 0x13000000, the address built from accManufacturer.
        /// </summary>
        public string accMFName
        {
            get
            {

                return Get_FW_String_Data("sys.direct.read 0x41 0x13000000 32", ERRCODE.ERR_Get_Accessory_Mfg);
            }
            set
            {
                Set_Software_Data("sys.direct.write 0x41 0x13000000", value, false);

            }

        }

        public string accProductName
        {
            get
            {
                return Get_FW_String_Data("sys.direct.read 0x41 0x14000000 32", ERRCODE.ERR_Get_Accessory_ProductName);
            }
            set
            {
                Set_Software_Data("sys.direct.write 0x41 0x14000000", value, false);
            }

        }
        public string accModelName
        {
            get
            {
                return Get_FW_String_Data("sys.direct.read 0x41 0x15000000 32", ERRCODE.ERR_Get_Accessory_Model);
            }
            set
            {
                Set_Software_Data("sys.direct.write 0x41 0x15000000", value, false);
            }
        }


        /// <summary>
        /// Same version pattern on parameter 0x11, the value of accHWVersion.
        /// </summary>
        public string accHWVersion
        {
            get
            {
                return Get_Version_Data("direct.param.get 0x41 0x11", ERRCODE.ERR_Get_Accessory_HW);
            }
            set
            {
                Set_Software_Data("direct.param.set 0x41 0x11", value, true);
            }

        }

        public string accFWVersion
        {
            get
            {
                return Get_Version_Data("direct.param.get 0x41 0x12", ERRCODE.ERR_Get_Accessory_FW);
            }
            set
            {
                Set_Software_Data("direct.param.set 0x41 0x12", value, true);
            }

        }

        public string accAPPBundleID
        {
            get
            {
                return Get_FW_String_Data("sys.direct.read 0x41 0x18000000 32", ERRCODE.ERR_Get_Accessory_AppID);
            }
            set
            {
                Set_Software_Data("sys.direct.write 0x41 0x18000000", value, false);
            }

        }

        public string accEAPID
        {
            get
            {
                return Get_FW_String_Data("sys.direct.read 0x41 0x17000000 32", ERRCODE.ERR_Get_Accessory_EAPID);
            }
            set
            {
                Set_Software_Data("sys.direct.write 0x41 0x17000000", value, false);
            }

        }

        public string accSerialNumber
        {
            get
            {
                return Get_FW_String_Data("sys.direct.read 0x41 0x16000000 32", ERRCODE.ERR_Get_Accessory_SerialNum);
            }
            set
            {
                Set_Software_Data("sys.direct.write 0x41 0x16000000", value, false);
            }

        }

        /// <summary>
        /// Expects an 11-character reply: "0x", eight hex digits and one more byte. Characters 2 to
        /// 9 become HWVersion[0..3], so "0x00010203" gives {0,1,2,3} and the string "1.2.3". A
        /// failed send leaves receiveLen at 0, which takes the error branch.
        /// </summary>
        string Get_Version_Data(string cmd, ERRCODE errcode)
        {
            Cmd_Set(cmd, ref receiveBuffer, ref receiveLen);

            if (receiveLen != 11)
            {
                HWVersion[0] = 0;
                HWVersion[1] = 0;
                HWVersion[2] = 0;
                HWVersion[3] = 0;
                errorMessage = errcode.ToString();
                return "ERROR";
            }
            else
            {
                HWVersion[0] = (byte)(Hex_to_Binary(receiveBuffer[2]) * 16 + Hex_to_Binary(receiveBuffer[3]));
                HWVersion[1] = (byte)(Hex_to_Binary(receiveBuffer[4]) * 16 + Hex_to_Binary(receiveBuffer[5]));
                HWVersion[2] = (byte)(Hex_to_Binary(receiveBuffer[6]) * 16 + Hex_to_Binary(receiveBuffer[7]));
                HWVersion[3] = (byte)(Hex_to_Binary(receiveBuffer[8]) * 16 + Hex_to_Binary(receiveBuffer[9]));
            }

            errorMessage = ERRCODE.NOERR.ToString();

            return HWVersion[1].ToString() + "." + HWVersion[2].ToString() + "." + HWVersion[3].ToString();
        }


        /// <summary>
        /// The reply is split on spaces, "0x" and NUL with empty pieces removed, so "0x41 0x42 0x00
        /// 0x43" gives "41", "42", "00", "43" and the result "AB", stopping at the first "00". An
        /// empty reply returns "ERROR" without setting errorMessage to errcode; a first token
        /// containing "Error" does set it.
        /// </summary>
        string Get_FW_String_Data(string cmd, ERRCODE errcode)
        {
            int i;
            string name = "";

            Cmd_Set(cmd, ref receiveBuffer, ref receiveLen);

            if (receiveLen == 0)
                return "ERROR";

            string[] str1 = Encoding.ASCII.GetString(receiveBuffer, 0, receiveLen).Split(new string[] { " ", "0x", "\0" }, StringSplitOptions.RemoveEmptyEntries);

            if (str1[0].IndexOf("Error") != -1)
            {
                errorMessage = errcode.ToString();
                return "ERROR";
            }

            for (i = 0; i < str1.Length; i++)
            {
                if (str1[i] == "00") break;
                // Each token is parsed as hex and turned into the char with that code. A token
                // that is not hex throws FormatException.
                name += Convert.ToChar(Int32.Parse(str1[i], System.Globalization.NumberStyles.HexNumber)).ToString();
            }

         
            return name;
        }


        /// <summary>
        /// Sets parameter 0x1F (accCommitConfigParams) to 1; the reply is not inspected and nothing
        /// is returned.
        /// </summary>
        public void ACC_Commite_ConfigParams()
        {
            Cmd_Set("direct.param.set 0x41 0x1F 1", ref receiveBuffer, ref receiveLen);
        }

        /// <summary>
        /// An empty value sends nothing. In version form, each dotted field becomes uppercase hex
        /// after " 0x00"; a field over 255 gives three digits, and a non-numeric field throws
        /// FormatException. In string form, each ASCII byte becomes "0xHH " followed by a closing
        /// 0x00, so "AB" appends " 0x41 0x42 0x00". Encoding.ASCII turns non-ASCII characters into
        /// '?' (0x3F).
        /// </summary>
        void Set_Software_Data(string s, string value, bool version_flag)
        {

            string[] b;
            string val = "";
            if (value != "")
            {
                if (version_flag)
                {
                    b = value.Split('.');
                    for (var i = 0; i < b.Length; i++)
                    {

                        val += string.Format("{0:X2}", Convert.ToInt32(b[i])).PadLeft(2, '0');
                    }
                    val = " 0x00" + val;
                    s = s + val;
                    Cmd_Set(s, ref receiveBuffer, ref receiveLen);
                }
                else
                {
                    byte[] sctring_data;
                    sctring_data = Encoding.ASCII.GetBytes(value);

                    for (var i = 0; i < sctring_data.Length; i++)
                    {
                        val = val + "0x" + sctring_data[i].ToString("X").PadLeft(2, '0') + " ";
                    }
                    val = val + "0x00";
                    s = s + " " + val;
                    Cmd_Set(s, ref receiveBuffer, ref receiveLen);
                }

            }
        }

        /// <summary>
        /// Program Flash Functions
        /// </summary>
        /// 
        public void Erase_Flash(uint baseIndex, uint partSize, ref int counter)
        {
            // Sends one erase per 4096-byte sector from baseIndex without checking replies;
            // counter grows by 4096 per sector so callers can show progress.
            uint i;
            string str = "direct.param.set 0x41 0x76";
            string str1 = "";
            uint startAddr = baseIndex;
            // Integer division drops a partial sector: a partSize of 10000 gives 2 sectors.
            uint sectorCount = partSize / (4 * 1024);
            for (i = 0; i < sectorCount; i++)
            {
                // Formatting the address with six hex digits and cutting the last three sends the
                // address divided by 4096: 0x012000 goes out as "0x012", sector 0x12.
                str1 = str + " 0x" + startAddr.ToString("X6");
                str1 = str1.Substring(0, str1.Length - 3);
                Cmd_Set(str1, ref receiveBuffer, ref receiveLen);
                startAddr += 4096;
                counter += 4096;

            }

          
        }

        /// <summary>
        /// Writes the image only after flash access is granted. Only the App0 sectors are then
        /// committed, with image types 2 (firmware), 1 (parameter) and 3 (data). Returns false
        /// when flash access is refused or the commit is not confirmed.
        /// </summary>
        public bool Macro_Program_Image(Flash_Sector FS, uint flashSectorSize, uint baseIndex, uint partSize, string fileName, ref int counter)
        {
            byte[] data;
            data = File.ReadAllBytes(fileName);
            uint dataLen = (uint)data.Length;
            // Since the data is transfered on inbound page boundaries, the end of the image file may contain
            // extra data.  So the byte count of pages to be transfered is computed.
            int blockPages = (int)dataLen / (int)flashSectorSize;
            // Rounds up: a 10000-byte file with a flashSectorSize of 4096 gives 2 full pages plus
            // a partial one, so blockPages is 3, which flashCommit sends as its last argument. A
            // flashSectorSize of 0 throws DivideByZeroException in the division above.
            if ((dataLen % flashSectorSize) > 0)
                blockPages++;
            
            // The replies to the individual writes are not checked; for App0 sectors only the
            // commit reply decides the result.
            if (Get_Flash_Privileges())
            {
                Image_Write(ref fileName, ref baseIndex, ref counter);
                switch (FS)

                {
                    case Flash_Sector.Bootloader:
                        break;
                    case Flash_Sector.WorkingParameter:
                        break;
                    case Flash_Sector.Persistent:
                        break;
                    case Flash_Sector.App0Firmware:
                        return flashCommit(baseIndex, 2, blockPages, 0);
                    case Flash_Sector.App0Parameter:
                        return flashCommit(baseIndex, 1, blockPages, 0);
                    case Flash_Sector.App0Data:
                        return flashCommit(baseIndex, 3, blockPages, 0);
                     
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sends the file in chunks of up to 256 bytes, each as "sys.flash.write 0xAAAAAAAA"
        /// followed by " 0xHH" per byte. A 600-byte file at 0x1000 goes out as 256 bytes at 0x1000,
        /// 256 at 0x1100 and 88 at 0x1200. An empty file sends nothing, because address already
        /// equals endaddress.
        /// </summary>
        public void Image_Write(ref string fileName, ref uint baseIndex, ref int counter)
        {

            uint i;
            uint address;
            string str;
            uint blockSectors = 256;
            byte[] data = File.ReadAllBytes(fileName);
            byte[] buf = new byte[blockSectors];
            uint length = (uint)data.Length;
            uint endaddress = baseIndex + length;
            if (length < blockSectors)
                blockSectors = length;
            address = baseIndex;
            while (address < endaddress)
            {
                for (i = address; i < address + blockSectors; i++)
                {
                    buf[i - address] = data[i - baseIndex];
                }
                str = "sys.flash.write 0x" + address.ToString("X8") + " ";
                str += DataToString(buf.Take((int)blockSectors).ToArray());
                Cmd_Set(str, ref receiveBuffer, ref receiveLen);
                address += blockSectors;
                // counter takes the absolute address reached, not a byte count, so it ends at
                // baseIndex plus the file length.
                counter = (int)address;
                // Shrinks the last chunk to the bytes left: with 88 remaining, blockSectors
                // becomes 88 and the loop ends after that write.
                if ((endaddress - address) < blockSectors)
                    blockSectors = endaddress - address;
            }
          
        }
        /// <summary>
        /// True when "sys.flash.read" returns exactly 5 characters, the same test execMode uses for
        /// its 0x16 result.
        /// </summary>
        bool isFlashReadOK()
        {
            int len = 0;
            byte[] receiveBuf = new byte[128];
            if (!Cmd_Set("sys.flash.read", ref receiveBuf, ref len)) return false;
            if (len == 5)
                return true;
            return false;
        }
        /// <summary>
        /// The address is offset ORed with flashCommit (121, 0x79) in the top byte and the low 24
        /// bits of baseIndex. So baseIndex 0x010000 with image type 2 and 3 pages sends
        /// "sys.direct.write 0x41 0x79010000 2 3". With baseIndex 0, nothing is appended to the
        /// prefix. Only a reply starting with "OK" counts as success.
        /// </summary>
        bool flashCommit(uint baseIndex, int imageType, int imageSectorSize, uint offset)
        {
            string script = "sys.direct.write 0x41 ";
            if (baseIndex > 0)
            {
                baseIndex = (offset) | ((uint)ParameterID.flashCommit << 24) | (baseIndex & 0xffffff);
                script = script + "0x" + baseIndex.ToString("X08") + " ";
                script = script + imageType.ToString() + " " + imageSectorSize.ToString();
            }
            if (!(Cmd_Set(script, ref receiveBuffer, ref receiveLen)))
                return false;
            if (receiveBuffer[0] == 'O' && receiveBuffer[1] == 'K')
            {
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// Returns at once if the flash access status already ends in '1'. Otherwise it reads the
        /// challenge, reads 128 bytes at 0x03000000 as the key source, XORs the challenge with the
        /// key and writes it back. The challenge and response steps are not checked; the second
        /// status read decides.
        /// </summary>
        bool Get_Flash_Privileges()
        {
            // 641 bytes hold a 128-byte read at five characters per byte, plus one trailing byte.
            byte[] receiveBuf = new byte[641];
            byte[] challenge = new byte[16];
           
                if (flashAccessStatus())
                {
                    return true;
                }
                else
                {
                    flashAccessChallenge(ref challenge);


                    if (!Cmd_Set("sys.direct.read 0x41 0x03000000 128", ref receiveBuf, ref receiveLen))
                        return false;
                    getResponse(ref receiveBuf, ref challenge);
                    flashAccessResponse(ref challenge);

                    if (!flashAccessStatus())
                        return false;

                }
            
            return true;

        }
        /// <summary>
        /// Both the send and the 11-character length must hold, and the digit at index 9, the last
        /// hex digit of the value, must be '1'.
        /// </summary>
        bool flashAccessStatus()
        {
            if (!Cmd_Set("direct.param.get 0x41 0x72", ref receiveBuffer, ref receiveLen)) return false;

            if (receiveLen != 11) return false;
            if (receiveBuffer[9] == '1')
                return true;
            else
                return false;

        }
        /// <summary>
        /// Decodes the text of the whole receiveBuffer, but only the first 16 hex tokens are used.
        /// receiveLen serves as the loop index, so afterwards it holds 16 rather than the reply
        /// length. Fewer than 16 tokens throws IndexOutOfRangeException, and a token such as
        /// "Error" throws FormatException.
        /// </summary>
        bool flashAccessChallenge(ref byte[] challenge)
        {
            if (!Cmd_Set("sys.direct.read 0x41 0x73000000 16", ref receiveBuffer, ref receiveLen))
                return false;
            string[] Buffer1 = Encoding.ASCII.GetString(receiveBuffer).
                Split(new string[] { " ", "0x", "\0" }, StringSplitOptions.RemoveEmptyEntries);
            receiveLen = 0;
            while (receiveLen < challenge.Length)
            {
                challenge[receiveLen] = Convert.ToByte(Buffer1[receiveLen], 16);
                receiveLen++;
            }
            return true;
        }
        /// <summary>
        /// Decodes each hex token of buf into receiveBuf (up to 128 fit) and sums the bytes up to
        /// the first zero. crc keeps the low 8 bits of that sum, and each challenge byte is XORed
        /// with it. Bytes 0x41 0x42 0x00 give 0x83, so a challenge byte 0x10 becomes 0x93. More
        /// than 128 tokens throws IndexOutOfRangeException.
        /// </summary>
        void getResponse(ref byte[] buf, ref byte[] challenge)
        {
            int i = 0, len = 0;
            byte crc;
            byte[] receiveBuf = new byte[128];
            string[] Buffer1 = Encoding.ASCII.GetString(buf).
               Split(new string[] { " ", "0x", "\0" }, StringSplitOptions.RemoveEmptyEntries);
            for (len = 0; len < Buffer1.Length; len++)
                receiveBuf[len] = Convert.ToByte(Buffer1[len], 16);

            for (len = 0; len < Buffer1.Length; len++)
            {
                if (receiveBuf[len] == 0)
                    break;
                i += receiveBuf[len];
            }
            crc = (byte)(i & 0xff);
            for (len = 0; len < challenge.Length; len++)
            {
                challenge[len] = (byte)(challenge[len] ^ crc);

            }

        }
        /// <summary>
        /// Each byte goes out as a two-digit "0xHH ". i is passed as the length reference, so it
        /// ends up holding the reply length; only the send result is returned.
        /// </summary>
        bool flashAccessResponse(ref byte[] challenge)
        {
            string cmd = "sys.direct.write 0x41 0x74000000 ";
            int i;
            for (i = 0; i < challenge.Length; i++)
            {
                cmd = cmd + "0x" + challenge[i].ToString("X2") + " ";
            }
            return Cmd_Set(cmd, ref receiveBuffer, ref i);
        }

        /// <summary>
        /// Gain trim
        /// </summary>
        public bool SetSpeakerTrimValue(float value, int ID)
        {
            // Selects trim slot ID on parameter 0x5e, then writes the value on 0x5f, in that
            // order. The value is the float's bytes as hex in reverse order, so on a little-endian
            // host 1.0f is sent as 0x3f800000.
            byte[] receiveBuf = new byte[128];
            int len = 0;
            string ss = ByteToString(BitConverter.GetBytes(value));
            if (!Cmd_Set("direct.param.set 0x41 0x5e " + ID.ToString(),ref receiveBuf, ref len))
              return false;          
             if (!Cmd_Set("direct.param.set 0x41 0x5f 0x" + ss, ref receiveBuf, ref len))
              return false;
            return true;
          
        }
        //This function is used to overload cmd_set by updown stream
        public bool Cmd_Set(string s)
        {
            // Public overload that sends the reply into the shared receiveBuffer and receiveLen
            // fields.
            return _Cmd_Set(s, ref receiveBuffer, ref receiveLen);
        }
        /// <summary>
        /// Callers pass either the shared fields or a local buffer; the reply length is capped at
        /// that buffer's size.
        /// </summary>
        bool Cmd_Set(string s, ref byte[] receiveBuffer, ref int receiveLen)
        {
            return _Cmd_Set(s, ref receiveBuffer, ref receiveLen);
        }

       /// <summary>
       /// Returns true whenever a reply was read, even if its text reports an error, so callers
       /// inspect the reply themselves. Exceptions other than SocketException and IOException are
       /// not caught.
       /// </summary>
       public bool _Cmd_Set(string s, ref byte[] receiveBuffer, ref int receiveLen)
        {

            receiveLen = 0;

            s = s + " ";
            errorMessage = ""; //清除錯誤訊息

            byte[] sendData = Encoding.ASCII.GetBytes(s);
            // The space added above is overwritten with 0, so "reset" is sent as the five letters
            // followed by a zero byte.
            sendData[sendData.Length - 1] = 0x0;
            TcpClient AVclient = null;
            try
            {
                //宣告TcpClient物件
                AVclient = new TcpClient(serverIP, serverPort);
                if (!AVclient.Connected)
                {
                    return false;
                }
                // Five seconds here, against three in Direct_Get and Sys_Direct_Read.
                AVclient.ReceiveTimeout = 5000;

                //和server要求串流。
                NetworkStream stream = AVclient.GetStream();

                //送出命令。
                stream.Write(sendData, 0, sendData.Length);

                // Only one Read is made, so receiveLen is the size of the first chunk that
                // arrives. It is capped at receiveBuffer.Length. A read timeout surfaces as an
                // IOException.
                receiveLen = stream.Read(receiveBuffer, 0, receiveBuffer.Length);

                AVclient.Close();
                return true;
            }
            catch (SocketException socketEx)
            {
                errorMessage = socketEx.ToString(); //記錄錯誤訊息
                return false;
            }
            catch (IOException ioEx)
            {
                errorMessage = ioEx.ToString();
                return false;
            }
            finally
            {
                AVclient?.Close();
            }

        }
      
        /// <summary>
        /// Maps one ASCII hex digit to its value: '0'-'9' (48-57) minus 48, 'A'-'F' (65-70) minus
        /// 55, and through the last branch 'a'-'f' (97-102) minus 87, so 'B' and 'b' both give 11.
        /// Other characters give meaningless values instead of an error.
        /// </summary>
        byte Hex_to_Binary(byte v)
        {
            if (v < 58)
                return (byte)(v - 48);
            if (v < 71)
                return (byte)((v - 55));

            return (byte)(v - 87);

        }
        /// <summary>
        /// Each byte becomes " 0xHH" with a leading space, so {0x01, 0xAB} becomes " 0x01 0xAB".
        /// </summary>
        String DataToString(byte[] data)
        {

            String str = "";
            int i;

            for (i = 0; i < data.Length; i++)
            {
                str = str + " " + "0x" + data[i].ToString("X2");
            }

            return str;

        }
        /// <summary>
        /// Modes 0 and 0x16 return true without sending anything. Mode 1 requires
        /// Host_Authentication, a write to 0x25000000, a two-second wait, a Mode reading of 0 and
        /// then Flash_Authentication. Any other value, including 0xff from a failed read, returns
        /// false.
        /// </summary>
        public bool bootJumpToBootloader()
        {
            switch (execMode)
            {
                case 0:
                    break;
                case 1:
                    if (!Host_Authentication())
                        return false;
                    // The reply to the jump write is not checked; the Mode read after the pause
                    // decides.
                    Cmd_Set("sys.direct.write 0x40 0x25000000");
                    Thread.Sleep(2000);
                    if (Mode == 0)
                    {
                        if(!(Flash_Authentication()))
                            return false;
                    }
                    else return false;
                    break;
                case 0x16:
                    break;
                default:
                    return false;

            }
            return true;
        }
        /// <summary>
        /// Sets 0x7e to 1, sends "reset", waits four seconds, and succeeds only if Mode then reads
        /// 1. The replies to the first two commands are not checked.
        /// </summary>
        public bool bootJumpToApplication()
        {

            Cmd_Set("direct.param.set 0x41 0x7e 1", ref receiveBuffer, ref receiveLen);
            Cmd_Set("reset", ref receiveBuffer, ref receiveLen);
            Thread.Sleep(4000);
            if (Mode == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// dBGain is appended as one hex digit to each prefix, so 12 turns "0x10" into "0x10c" and
        /// "0x100" into "0x100c". Each of the six prefixes, 0x10 to 0x200, has a single bit set.
        /// The replies are ignored.
        /// </summary>
        public void AllADCInit(int dBGain)
        {


            if ((dBGain < 0) || (dBGain > 15))
                dBGain = 0;  // Maximum gain

            Cmd_Set("direct.param.set 0x41 0x45 0x10" + dBGain.ToString("x"));
            Cmd_Set("direct.param.set 0x41 0x45 0x20" + dBGain.ToString("x"));
            Cmd_Set("direct.param.set 0x41 0x45 0x40" + dBGain.ToString("x"));
            Cmd_Set("direct.param.set 0x41 0x45 0x80" + dBGain.ToString("x"));
            Cmd_Set("direct.param.set 0x41 0x45 0x100" + dBGain.ToString("x"));
            Cmd_Set("direct.param.set 0x41 0x45 0x200" + dBGain.ToString("x"));
        }



        /// <summary>
        /// Sends f in decimal on 0x51 (diagTSFrequency); TrimSetting sends 375 the same way.
        /// </summary>
        public bool SetTSAFrequency(int f)
        {
            return Cmd_Set("direct.param.set 0x41 0x51 " + f.ToString());
        }

        /// <summary>
        /// For example, ADC_LOOPBACK is sent as "direct.param.set 0x41 0x41 2".
        /// </summary>
        public bool SetAudioSource(AudioSource a)
        {
            int level;
            level = (byte)a;
            string cmd = "direct.param.set 0x41 0x41 " + level.ToString();
            return Cmd_Set(cmd);

        }

        /// <summary>
        /// The value is written after "0x" but formatted in decimal; for 0 to 3 both readings
        /// agree.
        /// </summary>
        public bool SetHP_OutputEnable(HP_Output a)
        {
            int level;
            level = (byte)a;
            string cmd = "direct.param.set 0x41 0x4d 0x" + level.ToString();
            return Cmd_Set(cmd);

        }


        /// <summary>
        /// Starts a measurement by setting 0x53 to 1, then polls it about every 10 ms while the
        /// status digit at index 9 is '1'. It returns true as soon as that digit changes, and false
        /// once five seconds have passed.
        /// </summary>
        public bool TSAMeasure()
        {
            byte[] receiveBuf = new byte[128];
            int len = 0;
            Cmd_Set("direct.param.set 0x41 0x53 1");
            DateTime dateTime = DateTime.Now;
            TimeSpan spend;
            do
            {
                Cmd_Set("direct.param.get 0x41 0x53", ref receiveBuf, ref len);
                Thread.Sleep(10);
                spend = DateTime.Now - dateTime;
            } while (receiveBuf[9] == '1' && spend.Seconds < 5);

            // spend.Seconds is the whole-seconds part of the TimeSpan, which matches the elapsed
            // seconds while the wait stays under a minute.
            if (spend.Seconds >= 5)
                return false;

            return true;
        }

        /// <summary>
        /// Same mapping as Hex_to_Binary.
        /// </summary>
        byte h2b(byte v)
        {

            if (v < 58)
                return (byte)(v - 48);
            if (v < 71)
                return (byte)((v - 55));
            return (byte)(v - 87);

        }

        /// <summary>
        /// Reads six values from 0x54000000, 0x54010000 and so on up to 0x54050000, one 24-byte
        /// read each. The first four bytes of each reply become a float times 1000, so adcdata
        /// needs at least six entries. Each read is followed by a 100 ms pause.
        /// </summary>
        public void GeADCAmplitude(ref float[] adcdata)
        {

            byte[] receiveBuf = new byte[128];
            int rlen = 0;
            int i = 0;
            for (i = 0; i < 6; i++)
            {
                // i.ToString() is a single digit for i from 0 to 5, so the address keeps eight hex
                // digits.
                Cmd_Set("sys.direct.read 0x41 0x540" + i.ToString() + "0000 24 ", ref receiveBuf, ref rlen);

                receiveBuf[0] = (byte)(h2b(receiveBuf[2]) * 16 + h2b(receiveBuf[3]));
                receiveBuf[1] = (byte)(h2b(receiveBuf[7]) * 16 + h2b(receiveBuf[8]));
                receiveBuf[2] = (byte)(h2b(receiveBuf[12]) * 16 + h2b(receiveBuf[13]));
                receiveBuf[3] = (byte)(h2b(receiveBuf[17]) * 16 + h2b(receiveBuf[18]));

                // BitConverter.ToSingle uses host byte order, so on a little-endian host the first
                // byte in the reply is the least significant.
                adcdata[i] = (BitConverter.ToSingle(receiveBuf, 0)) * 1000;
                Thread.Sleep(100);
            }


        }



        /// <summary>
        /// Only a gain of exactly 1.2f is sent; any other value returns false without a command.
        /// 1.2f goes to 0x46 (diagVoiceDSPGain) as 0x3f99999a.
        /// </summary>
        public bool SetVoiceDSPGain(float gain)
        {
            byte[] receiveBuf = new byte[128];
            int len = 0;

            if (gain == 1.2f)
            {
                if (!Cmd_Set("direct.param.set 0x41 0x46 0x" + ByteToString(BitConverter.GetBytes(gain)), ref receiveBuf, ref len))
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the audio source to 1, then polls until the status digit at index 9 is no longer
        /// '0'. The counter check runs before the loop test, so the tenth poll returns false
        /// whatever it reads, leaving nine usable polls about 200 ms apart. Two ADC settings on
        /// 0x45 and the TSA frequency 375 follow, and each must send.
        /// </summary>
        public bool TrimSetting()
        {
            byte[] receiveBuf = new byte[128];
            int len = 0;
            int counter = 0;
            //Set Audio Souce
            if (!Cmd_Set("direct.param.set 0x41 0x41 1", ref receiveBuf, ref len))
                return false;
            do
            {
                if (!Cmd_Set("direct.param.get 0x41 0x41", ref receiveBuf, ref len))
                    return false;
                counter += 1;
                if (counter >= 10) return false;
                Thread.Sleep(200);

            }
            while (receiveBuf[9] == '0');

            //ADC SETTING
            if (!Cmd_Set("direct.param.set 0x41 0x45 0x8100", ref receiveBuf, ref len))
                return false;
            if (!Cmd_Set("direct.param.set 0x41 0x45 0x8400", ref receiveBuf, ref len))
                return false;

           
            //TSA frequency
            if (!Cmd_Set("direct.param.set 0x41 0x51 375", ref receiveBuf, ref len))
                return false;
            return true;

        }
        /// <summary>
        /// Sends cmd into buf and decodes the first four bytes of the reply as a float times 1000
        /// into value. It returns true on every path; the send result is not passed on.
        /// </summary>
        public bool ReadTSA(int freq, ref byte[] buf, ref int len, string cmd, ref float value)
        {
            Cmd_Set(cmd, ref buf, ref len);

            buf[0] = (byte)(h2b(buf[2])* 16 + h2b(buf[3])); //1.2
            buf[1] = (byte)(h2b(buf[7]) * 16 + h2b(buf[8])); //3.2
            buf[2] = (byte)(h2b(buf[12]) * 16 + h2b(buf[13])); //1.1
            buf[3] = (byte)(h2b(buf[17]) * 16 + h2b(buf[18])); //3.1
            
            value =  BitConverter.ToSingle(buf, 0)*1000;
               
            return true;

        }

        /// <summary>
        /// Returns 0 after a committed trim, 1 when a command or measurement fails, 2 when a
        /// channel reads below 1 after scaling, and 3 when timeout seconds pass. Channels 0 and 2
        /// and channels 1 and 3 form pairs that count as matched within 1. If they match at the
        /// first measurement, no trim is written.
        /// </summary>
        public int Trim_Calibraion(float[] goldenTrim, float[] goldenVrms, int timeout, ref float[] newTrim, ref float[] measureVrms)
        {


            byte[] receiveBuf = new byte[128];
            // Per-channel divisors: each reading is divided by its entry and multiplied by
            // 353.553, so a reading of 768.8 on channel 0 becomes 353.553.
            float[] spkVrms = { 768.8f, 768.8f, 763f, 762.9f };
            byte[] tempTable;
            byte[] svalue;
            string StringValue = "";
            int j = 0;


            if (!TSAMeasure())
                return 1;
            for (int i = 0; i < 4; i++)
            {
                ReadTSA(1125, ref receiveBuf,ref j, "sys.direct.read 0x41 0x54" + i.ToString("00") + "0000 24", ref measureVrms[i]);
                measureVrms[i] = (measureVrms[i] / spkVrms[i]) * (float)353.553;
                if (measureVrms[i] < (float)1)
                    return 2;
            }
            if ((Math.Abs(measureVrms[0] - measureVrms[2]) > 1) || (Math.Abs(measureVrms[1] - measureVrms[3]) > 1))
            {

                DateTime dateTime = DateTime.Now;
                int m;
                int flag = 0;
                while (flag == 0)
                {
                    for (int i = 0; i < 4; i++)
                    {

                        // Scales each trim by goldenVrms over the measured value: trim 1.0 with
                        // goldenVrms 350 and a measured 355 gives about 0.986.
                        newTrim[i] = goldenTrim[i] * (goldenVrms[i] / measureVrms[i]);
                        tempTable = BitConverter.GetBytes(newTrim[i]);
                        // Reversing the bytes before hex-encoding gives the same text as
                        // ByteToString on the original bytes, for example "3f800000" for 1.0f on a
                        // little-endian host.
                        svalue = new byte[] { tempTable[3], tempTable[2], tempTable[1], tempTable[0] };
                        StringValue = ByteArrayToString(svalue);

                        // Channels 0 to 3 are selected as trim slots 2 to 5.
                        if (!Cmd_Set("direct.param.set 0x41 0x5e " + (i + 2).ToString(), ref receiveBuf, ref j))
                            return 1;
                        if (!Cmd_Set("direct.param.set 0x41 0x5f 0x" + StringValue, ref receiveBuf, ref j))
                            return 1;
                        if (!TSAMeasure())
                            return 1;
                        // All four channels are measured again after each single-channel update,
                        // and the pass ends as soon as both pairs match.
                        for (m = 0; m < 4; m++)
                        {
                            ReadTSA(1125, ref receiveBuf, ref j, "sys.direct.read 0x41 0x54" + m.ToString("00") + "0000 24", ref measureVrms[m]);
                            measureVrms[m] = (measureVrms[m] / spkVrms[m]) * (float)353.553;
                            
                            if (measureVrms[m] < (float)1)
                                return 2;
                        }

                        if ((Math.Abs(measureVrms[0] - measureVrms[2]) <= 1) && (Math.Abs(measureVrms[1] - measureVrms[3]) <= 1))
                        {
                            flag = 1;
                            break;
                        }



                    }

                    // Elapsed time is checked once per pass, after the channel loop, as total
                    // seconds against timeout.
                    TimeSpan spend = DateTime.Now - dateTime;
                    if (spend.TotalSeconds > timeout)
                    {
                        return 3;
                    }
                }


            }
            // 0x5D is diagGainTrimCommit, set to 1 once the pairs match.
            if (!Cmd_Set("direct.param.set 0x41 0x5D 1", ref receiveBuf, ref j))
                return 1;
            return 0;




        }

        /// <summary>
        /// Sets app parameter 0x85 to 0, waits one second, sets 0xE2 to 2 and waits thirty seconds.
        /// process goes up by one each second, 31 in total, and the call blocks for about that
        /// long.
        /// </summary>
        public bool OEDPinkTest(ref int process)
        {
            int j;
            byte[] buffer = new byte[128];
            int len = 0;

            if (!Cmd_Set("app.param.set 0x85 0", ref buffer, ref len))
                return false;

          for(j=0;j<1;j++)
            {
                process = process + 1;
                Thread.Sleep(1000);
            }

            if (!Cmd_Set("app.param.set 0xE2 2", ref buffer, ref len))
                return false;

            for (j = 0; j < 30; j++)
            {
                process = process + 1;
                Thread.Sleep(1000);
            }
            return true;
        }

 
        /// <summary>
        /// Sets 0xE3 to 2, waits thirty seconds, then reads 24 bytes from 0xE6000000 and decodes
        /// them as six floats, so oedValue needs six entries. It then sets 0x85 to 1 and waits one
        /// second; process rises by 31 in total. It fails if any command fails or oedValue[3] is
        /// not positive.
        /// </summary>
        public bool OEDNoPinkTest(ref float[] oedValue, ref int process)
        {
            int j;
            byte[] buffer = new byte[128];
            byte[] data = new byte[4];

            int len = 0;

            if (!Cmd_Set("app.param.set 0xE3 2", ref buffer, ref len))
                return false;

            for (j = 0; j < 30; j++)
            {
                process = process + 1;
                Thread.Sleep(1000);
            }

            // The model number is written in decimal here as 64, the same number as 0x40. A
            // 24-byte reply at five characters per byte fits in the 128-byte buffer.
            if (!Cmd_Set("sys.direct.read 64 0xE6000000 24", ref buffer, ref len))
                return false;

          
            // Byte k of the reply sits at characters 5k+2 and 5k+3. Bytes 0-3 form oedValue[0],
            // bytes 4-7 form oedValue[1], and so on up to bytes 20-23, taken in reply order
            // without reversal.
            data[0] = (byte)(h2b(buffer[2]) * 16 + h2b(buffer[3]));
            data[1] = (byte)(h2b(buffer[7]) * 16 + h2b(buffer[8]));
            data[2] = (byte)(h2b(buffer[12]) * 16 + h2b(buffer[13]));
            data[3] = (byte)(h2b(buffer[17]) * 16 + h2b(buffer[18]));
            oedValue[0] =BitConverter.ToSingle(data, 0);
            data[0] = (byte)(h2b(buffer[22]) * 16 + h2b(buffer[23]));
            data[1] = (byte)(h2b(buffer[27]) * 16 + h2b(buffer[28]));
            data[2] = (byte)(h2b(buffer[32]) * 16 + h2b(buffer[33]));
            data[3] = (byte)(h2b(buffer[37]) * 16 + h2b(buffer[38]));
            oedValue[1] =BitConverter.ToSingle(data, 0);
            data[0] = (byte)(h2b(buffer[42]) * 16 + h2b(buffer[43]));
            data[1] = (byte)(h2b(buffer[47]) * 16 + h2b(buffer[48]));
            data[2] = (byte)(h2b(buffer[52]) * 16 + h2b(buffer[53]));
            data[3] = (byte)(h2b(buffer[57]) * 16 + h2b(buffer[58]));
            oedValue[2] =BitConverter.ToSingle(data, 0);
            data[0] = (byte)(h2b(buffer[62]) * 16 + h2b(buffer[63]));
            data[1] = (byte)(h2b(buffer[67]) * 16 + h2b(buffer[68]));
            data[2] = (byte)(h2b(buffer[72]) * 16 + h2b(buffer[73]));
            data[3] = (byte)(h2b(buffer[77]) * 16 + h2b(buffer[78]));
            oedValue[3] = BitConverter.ToSingle(data, 0);
            data[0] = (byte)(h2b(buffer[82]) * 16 + h2b(buffer[83]));
            data[1] = (byte)(h2b(buffer[87]) * 16 + h2b(buffer[88]));
            data[2] = (byte)(h2b(buffer[92]) * 16 + h2b(buffer[93]));
            data[3] = (byte)(h2b(buffer[97]) * 16 + h2b(buffer[98]));
            oedValue[4]= BitConverter.ToSingle(data, 0);
            data[0] = (byte)(h2b(buffer[102]) * 16 + h2b(buffer[103]));
            data[1] = (byte)(h2b(buffer[107]) * 16 + h2b(buffer[108]));
            data[2] = (byte)(h2b(buffer[112]) * 16 + h2b(buffer[113]));
            data[3] = (byte)(h2b(buffer[117]) * 16 + h2b(buffer[118]));
            oedValue[5]= BitConverter.ToSingle(data, 0);

        
            
            if (!Cmd_Set("app.param.set 0x85 1", ref buffer, ref len))
                return false;

            for (j = 0; j < 1; j++)
            {
                process = process + 1;
                Thread.Sleep(1000);
            }

            // oedValue[3] is the only value range-checked.
            if(oedValue[3] <= 0)
                return false;

            return true;
        }


        /// <summary>
        /// After TrimSetting, each pass measures all four channels and copies the scaled values
        /// into goldenVrms. It stops when the rounded differences are within 0.7 for channels 0 and
        /// 2 and within 0.5 for channels 1 and 3. Otherwise each trim moves 0.01 toward its pair's
        /// mean and all four are written before the next measurement. Return codes match
        /// Trim_Calibraion, and goldenTrim is changed in place.
        /// </summary>
        public int CalibrationGoldenValue(ref float[] goldenTrim, ref float[] goldenVrms, int timeout)
    {


        float[] vRms = new float[4];
        byte[] receiveBuf = new byte[128];
        float[] spkVrms = { 768.8f, 768.8f, 763f, 762.9f };
        byte[] tempTable;
        byte[] svalue;
        string StringValue = "";
        DateTime dateTime;
        TimeSpan spend;
        int j = 0;
        int i;
        float[] sVrms = new float[2];

        int flag = 0;
        if (!TrimSetting())
            return 1;
        dateTime = DateTime.Now;
            while (flag == 0)
            {
                if (!TSAMeasure())
                    return 1;
                for (i = 0; i < 4; i++)
                {
                    ReadTSA(1125, ref receiveBuf, ref j, "sys.direct.read 0x41 0x54" + i.ToString("00") + "0000 24",ref vRms[i]);
                    vRms[i] = (vRms[i] / spkVrms[i]) * (float)353.553;
                    goldenVrms[i] = vRms[i];
                    if (vRms[i] < (float)1)
                        return 2;
                }
                // Both values are rounded to one decimal before subtracting: 352.04 and 351.36
                // become 352.0 and 351.4, a difference of 0.6, which passes the 0.7 test.
                if ((Math.Abs(Math.Round(vRms[0], 1) - Math.Round(vRms[2], 1)) <= 0.7) && (Math.Abs(Math.Round(vRms[1], 1) - Math.Round(vRms[3], 1)) <= 0.5))
                    flag = 1;
                else
                {
                    // For example, vRms[0] of 352.0 and vRms[2] of 350.0 give a mean of 351.0, so
                    // goldenTrim[0] falls by 0.01 and goldenTrim[2] rises by 0.01. A channel equal
                    // to the mean after rounding keeps its trim.
                    sVrms[0] = (vRms[0] + vRms[2]) / 2;
                    sVrms[1] = (vRms[1] + vRms[3]) / 2;

                    if (Math.Round(vRms[0], 1) > Math.Round(sVrms[0], 1))
                    {
                        goldenTrim[0] = goldenTrim[0] - 0.01f;
                        // A lowered trim is floored at 0; no upper bound applies when a trim is
                        // raised.
                        if (goldenTrim[0] <= 0)
                            goldenTrim[0] = 0;
                    }
                    else if (Math.Round(vRms[0], 1) < Math.Round(sVrms[0], 1))
                        goldenTrim[0] = goldenTrim[0] + 0.01f;

                    if (Math.Round(vRms[2], 1) > Math.Round(sVrms[0], 1))
                    {
                        goldenTrim[2] = goldenTrim[2] - 0.01f;
                        if (goldenTrim[2] <= 0)
                            goldenTrim[2] = 0;
                    }
                    else if (Math.Round(vRms[2], 1) < Math.Round(sVrms[0], 1))
                        goldenTrim[2] = goldenTrim[2] + 0.01f;

                    //speaker
                    if (Math.Round(vRms[1], 1) > Math.Round(sVrms[1], 1))
                    {
                        goldenTrim[1] = goldenTrim[1] - 0.01f;
                        if (goldenTrim[1] <= 0)
                            goldenTrim[1] = 0;
                    }
                    else if (Math.Round(vRms[1], 1) < Math.Round(sVrms[1], 1))
                        goldenTrim[1] = goldenTrim[1] + 0.01f;

                    if (Math.Round(vRms[3], 1) > Math.Round(sVrms[1], 1))
                    {
                        goldenTrim[3] = goldenTrim[3] - 0.01f;
                        if (goldenTrim[3] <= 0)
                            goldenTrim[3] = 0;
                    }
                    else if (Math.Round(vRms[3], 1) < Math.Round(sVrms[1], 1))
                        goldenTrim[3] = goldenTrim[3] + 0.01f;


                    // All four trims are written on every round, changed or not, to slots 2 to 5.
                    for (i = 0; i < 4; i++)
                    {

                        tempTable = BitConverter.GetBytes(goldenTrim[i]);
                        svalue = new byte[] { tempTable[3], tempTable[2], tempTable[1], tempTable[0] };
                        StringValue = ByteArrayToString(svalue);
                        if (!Cmd_Set("direct.param.set 0x41 0x5e " + (i + 2).ToString(), ref receiveBuf, ref j))
                            return 1;
                        if (!Cmd_Set("direct.param.set 0x41 0x5f 0x" + StringValue, ref receiveBuf, ref j))
                            return 1;
                    }
                }

                // Elapsed time counts from after TrimSetting, so its polling does not use up the
                // timeout.
                spend = DateTime.Now - dateTime;
                if (spend.TotalSeconds > timeout)
                {
                    return 3;
                }

            }
            if (!Cmd_Set("direct.param.set 0x41 0x5D 1", ref receiveBuf, ref j))
                return 1;
            return 0;


        }

        /// <summary>
        /// Lowercase two-digit hex in array order: {0x3f, 0x80, 0x00, 0x00} gives "3f800000".
        /// </summary>
        public String ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        /// <summary>
        /// Inserting each pair at the front reverses the order: {0x00, 0x00, 0x80, 0x3f} gives
        /// "3f800000".
        /// </summary>
        public String ByteToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.Insert(0, String.Format("{0:x2}", b));
            return hex.ToString();
        }

        /// <summary>
        /// Sets 0x7e to 1 or 0 and then sends "reset". Unlike bootJumpToApplication, it neither
        /// waits nor checks the resulting mode.
        /// </summary>
        public void EnableApp(bool En)
        {
            string cmd;
            cmd = "direct.param.set 0x41 0x7e ";

            if (En)
                cmd = cmd + "1";
            else
                cmd = cmd + "0";
            Cmd_Set(cmd, ref receiveBuffer, ref receiveLen);
            Cmd_Set("reset", ref receiveBuffer, ref receiveLen);
        }

        /// <summary>
        /// check is replaced by a new four-entry array, so the caller's array is not reused. For
        /// channels 1 to 4, it selects the channel on 0x31, reads 0x32, and parses the reply as hex
        /// after removing "0x" and NULs, so "0x000001F4" gives 500. count is not reset and adds to
        /// the caller's value.
        /// </summary>
        public bool Check_Button(ref bool[] check, ref int count, ref float[] button_voltage)
        {
            byte[] receiveBuf = new byte[128];
            int len = 0;
            string str= "";
            check= new bool[4];
            int value;
            int i;

            for (i = 0; i < 4; i++)
            {
                if (!Cmd_Set("direct.param.set 0x41 0x31 0x" + (i + 1).ToString(), ref receiveBuf, ref len))
                    return false;
                if (!Cmd_Set("direct.param.get 0x41 0x32", ref receiveBuf, ref len))
                    return false;
                str = Encoding.UTF8.GetString(receiveBuf, 0, len);
                if (str.IndexOf("Error") > -1)
                    return false;
                str = str.Replace("0x", "");
                str = str.Replace("\0", "");
                value = Convert.ToInt32(str, 16);
                button_voltage[i] = value;
                // A value below 540 sets the entry true and is counted. Values from 540 to 1799
                // and from 1800 up both leave the entry false, the first range by default.
                if (value < 540)
                {
                    check[i] = true;
                    count = count + 1;
                }
                else if (value >= 1800)
                    check[i] = false;
            }

            return true;

        }

        /// <summary>
        /// Splits source into its first len bytes, returned through data, and the remainder,
        /// returned as the result. Five bytes with len 2 give data of 2 bytes and a rest of 3. A
        /// len at or above source.Length gives a full copy and an empty rest.
        /// </summary>
        byte[] index_array(byte[] source, out byte[] data, int len)
        {
            byte[] rest = new byte[source.Length > len ? source.Length - len : 0];
            if (source.Length > len)
                data = new byte[len];
            else
                data = new byte[source.Length];

            for (int i = 0; i < source.Length; i++)
            {
                if (i < len)
                    data[i] = source[i];
                else
                    rest[i - len] = source[i];
            }
            return rest;
        }

        /// <summary>
        /// Builds "direct.param.get 0x41 0x01" from (Bootloader, x890HWVersion), because "X" on a
        /// byte enum pads to two digits. It then sends the command zero-terminated, as _Cmd_Set
        /// does, with a three-second read timeout.
        /// </summary>
        bool Direct_Get(Model_ID model_ID, ParameterID parameter_ID, ref byte[] receiveBuffer, ref int len)
        {
            string cmd = "direct.param.get 0x";
            cmd += string.Format("{0:X}", model_ID);
            cmd += " 0x";
            cmd += string.Format("{0:X}", parameter_ID);
            cmd += " ";
            errorMessage = ""; //清除錯誤訊息

            byte[] sendData = Encoding.ASCII.GetBytes(cmd);
            sendData[sendData.Length - 1] = 0x0;
            TcpClient AVclient = null;
            try
            {
                AVclient = new TcpClient(serverIP, serverPort);
                if (!AVclient.Connected)
                {
                    return false;
                }
                AVclient.ReceiveTimeout = 3000;

                NetworkStream stream = AVclient.GetStream();
                stream.Write(sendData, 0, sendData.Length);
                len = stream.Read(receiveBuffer, 0, receiveBuffer.Length);

                AVclient.Close();
                return true;
            }
            catch (SocketException socketEx)
            {
                errorMessage = socketEx.ToString(); //記錄錯誤訊息
                return false;
            }
            catch (IOException ioEx)
            {
                errorMessage = ioEx.ToString();
                return false;
            }
            finally
            {
                AVclient?.Close();
            }
        }

        /// <summary>
        /// With addZero, the parameter fills the top byte of the address: (Bootloader,
        /// x890SerialNumber, "32") sends "sys.direct.read 0x41 0x03000000 32", the same text
        /// x890ASerialNumber uses. Without it, the parameter is sent as a plain two-digit hex
        /// value.
        /// </summary>
        bool Sys_Direct_Read(Model_ID model_ID, ParameterID parameter_ID, string setValue, ref byte[] receiveBuffer, ref int len, bool addZero)
        {
            string cmd = string.Format("sys.direct.read 0x{0:X} ", model_ID);
            if (!addZero)
                cmd = cmd + string.Format("0x{0:X} ", parameter_ID) + setValue + " ";
            else
                cmd = cmd + string.Format("0x{0:X}000000 ", parameter_ID) + setValue + " ";

            byte[] sendData = Encoding.ASCII.GetBytes(cmd);
            sendData[sendData.Length - 1] = 0x0;
            errorMessage = ""; //清除錯誤訊息
            TcpClient AVclient = null;
            try
            {
                AVclient = new TcpClient(serverIP, serverPort);
                if (!AVclient.Connected)
                {
                    return false;
                }
                AVclient.ReceiveTimeout = 3000;

                NetworkStream stream = AVclient.GetStream();
                stream.Write(sendData, 0, sendData.Length);
                len = stream.Read(receiveBuffer, 0, receiveBuffer.Length);

                AVclient.Close();
                return true;
            }
            catch (SocketException socketEx)
            {
                errorMessage = socketEx.ToString(); //記錄錯誤訊息
                return false;
            }
            catch (IOException ioEx)
            {
                errorMessage = ioEx.ToString();
                return false;
            }
            finally
            {
                AVclient?.Close();
            }
        }

        /// <summary>
        /// Enum-based form of the string reader with the same token parsing. It reads len bytes
        /// through Sys_Direct_Read into a 128-byte local buffer, which caps the reply text at 128
        /// characters.
        /// </summary>
        string Get_FW_String_Data(Model_ID model_ID, ParameterID parameter_ID, int len, bool addZero, ERRCODE errcode)
        {
            int size = 0, i;
            byte[] receiveBuf = new byte[128];

            Sys_Direct_Read(model_ID, parameter_ID, len.ToString(), ref receiveBuf, ref size, addZero);

            if (size == 0)
                return "ERROR";

            string name = "";
            string[] str1 = Encoding.ASCII.GetString(receiveBuf, 0, size).Split(new string[] { " ", "0x", "\0" }, StringSplitOptions.RemoveEmptyEntries);

            if (str1[0].IndexOf("Error") != -1)
            {
                errorMessage = errcode.ToString();
                return "ERROR";
            }

            for (i = 0; i < str1.Length; i++)
            {
                if (str1[i] == "00") break;
                name += Convert.ToChar(Int32.Parse(str1[i], System.Globalization.NumberStyles.HexNumber)).ToString();
            }

            return name;
        }

        /// <summary>
        /// Enum-based form of the version reader, going through Direct_Get with the same
        /// 11-character check. (Bootloader, accHWVersion) sends the same command the accHWVersion
        /// property uses.
        /// </summary>
        string Get_Version_Data(Model_ID model_ID, ParameterID parameter_ID, ERRCODE errcode)
        {
            int len = 0;
            byte[] receiveBuf = new byte[128];

            Direct_Get(model_ID, parameter_ID, ref receiveBuf, ref len);

            if (len != 11)
            {
                HWVersion[0] = 0;
                HWVersion[1] = 0;
                HWVersion[2] = 0;
                HWVersion[3] = 0;
                errorMessage = errcode.ToString();
                return "ERROR";
            }

            HWVersion[0] = (byte)(Hex_to_Binary(receiveBuf[2]) * 16 + Hex_to_Binary(receiveBuf[3]));
            HWVersion[1] = (byte)(Hex_to_Binary(receiveBuf[4]) * 16 + Hex_to_Binary(receiveBuf[5]));
            HWVersion[2] = (byte)(Hex_to_Binary(receiveBuf[6]) * 16 + Hex_to_Binary(receiveBuf[7]));
            HWVersion[3] = (byte)(Hex_to_Binary(receiveBuf[8]) * 16 + Hex_to_Binary(receiveBuf[9]));

            errorMessage = ERRCODE.NOERR.ToString();

            return HWVersion[1].ToString() + "." + HWVersion[2].ToString() + "." + HWVersion[3].ToString();
        }
    }


}
