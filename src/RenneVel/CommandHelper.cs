using System;
using System.Collections.Generic;
using System.Linq;

namespace RenneVel
{
    /// <summary>
    /// Created as part of the CNX effort, it helps build CNX commands and AVR commands embedded in USB messages
    /// </summary>
    static class CommandHelper
    {
        /// <summary>
        /// Payloads longer than this are cut to this many bytes by cnxCommandCreate, and peek
        /// requests longer than this are refused.
        /// </summary>
        private const int CNX_COMMAND_PAYLOAD_LENGTH_MAX = 16;
        /// <summary>
        /// CNX payload length goes on the wire in 4-byte words, so this is the divisor for the
        /// length byte.
        /// </summary>
        private const int CNX_COMMAND_PAYLOAD_LENGTH_SHORT = 4;
        /// <summary>
        /// Every AVR command is built in a zero-filled buffer of this size, so bytes that are never
        /// written go out as zero.
        /// </summary>
        private const int AVR_USB_MESSAGE_LENGTH = 64;
        private const byte AVR_SOURCE_CmdModuleId_App = 18;
        private const byte AVR_SOURCE_CmdModuleId_USB = 4;
        private const int CNX_USB_MESSAGE_LENGTH = 62;
        private const int PIC_USB_MESSAGE_LENGTH = 64;
        /// <summary>
        /// First byte of a PIC message that carries an embedded AVR command.
        /// </summary>
        private const byte DIAGEX_AVR_EXTENDED_COMMAND = 0xC1;
        /// <summary>
        /// Only the members handled in cnxCommandCreate produce a message; any other value makes it
        /// return null.
        /// </summary>
        public enum CnxCommandType
        {
            Version = 0,

            // Messages embedding AVR commands
            AvrTest = 0x01, 
            GameVolume = 0x2,
            ChatVolume = 0x3,
            SuperHumanHearing = 0x4,
            ChatBoost = 0x5,
            RoomModel = 0x6,
            MicGain = 0x7, 
            NoiseGate = 0x8,
		}
      
        /// <summary>
        /// CNX CNX device is USB, method name is anticipating other interfaces
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        static byte avrCommandModuleSource(this TestDevice device)
        {
            // stick to what testing does with AVRT0 - 1.0.2
            if (TestDevice.McuType.CNX == device.Processor)
            {
                return AVR_SOURCE_CmdModuleId_App;
            }
            else
            {
                return AVR_SOURCE_CmdModuleId_USB;
            }
        }

        /// <summary>
        /// Create an Intrapath message
        /// </summary>
        /// <param name="commandType"></param>
        /// <returns></returns>
        public static byte[] cnxCommandCreate(CnxCommandType commandType, byte[] payload)
        {
            byte[]  returnMessage = new byte[CNX_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;
            uint payloadLength = 0;
            UInt32 cmdTypeCode;
            UInt16 targetCode;

            // Each type maps to a 32-bit command code and a 16-bit target. AvrTest,
            // SuperHumanHearing, ChatBoost and RoomModel share the same command code and differ
            // only by target.
            if (CnxCommandType.AvrTest == commandType)
            {
                // message type to transport avr command = 0x9EB93200
                cmdTypeCode = 0x9EB93200;
                targetCode = 0x80;
            }
            else if (CnxCommandType.Version == commandType)
            {
                // 0xB32D2300
                cmdTypeCode = 0xB32D2300;
                targetCode = 0x103;
            }
            else if (CnxCommandType.GameVolume == commandType)
            {
                // 0x472CE118
                cmdTypeCode = 0x472CE118;
                targetCode = 0x40;
            }
            else if (CnxCommandType.ChatVolume == commandType)
            {
                // 0x472CE119
                cmdTypeCode = 0x472CE119;
                targetCode = 0x40;
            }
            else if ( (CnxCommandType.SuperHumanHearing == commandType) ||
                      (CnxCommandType.ChatBoost == commandType))
            {
                // All DAC type commands use "trim"
                // Address 0x9eb93200    
                cmdTypeCode = 0x9EB93200;
                targetCode = 0x60;
            }
            else if (CnxCommandType.RoomModel == commandType)
            {
                // All DAC type commands use "trim"
                // Address 0x9eb93200  
                cmdTypeCode = 0x9EB93200;
                targetCode = 0x4;
            }
			else if(CnxCommandType.MicGain == commandType)
			{
				cmdTypeCode = 0xD3086310;
				targetCode = 0x40;
			}
			else if (CnxCommandType.NoiseGate == commandType)
			{
				cmdTypeCode = 0xD3086319;
				targetCode = 0x07;
			}
			else
            {
                return null;
            }

            // Check sanity of payload and set length
            if (payload == null)
            {
                payloadLength = 0x0;
            }
            else if (payload.Length > CNX_COMMAND_PAYLOAD_LENGTH_MAX)
            {
                payloadLength = CNX_COMMAND_PAYLOAD_LENGTH_MAX;
            }
            else
            {
                payloadLength = (UInt32)payload.Length;
            }

            // RAW 1
            returnMessage[messageIndex++] = (byte)(0x1); // version = 1, but 0 if it is a response
            returnMessage[messageIndex++] = (byte)0x00;  // flag
            returnMessage[messageIndex++] = (byte)(payloadLength / CNX_COMMAND_PAYLOAD_LENGTH_SHORT);
            returnMessage[messageIndex++] = (byte)0x00; // pad 
            // Target and command code go out little-endian. For example, 0x9EB93200 is written as
            // 00 32 B9 9E.
            returnMessage[messageIndex++] = (byte)(targetCode & 0xff);       // target in LE
            returnMessage[messageIndex++] = (byte)((targetCode >> 8) & 0xff);
            returnMessage[messageIndex++] = (byte)(0x000000ff & cmdTypeCode);       // cmd in LE
            returnMessage[messageIndex++] = (byte)(0x000000ff & (cmdTypeCode >> 8));
            returnMessage[messageIndex++] = (byte)(0x000000ff & (cmdTypeCode >> 16));
            returnMessage[messageIndex++] = (byte)(0x000000ff & (cmdTypeCode >> 24));

            // Payload is just whatever the caller signs up for
            if (payload != null)
            {
                // Copies only payloadLength bytes, so the 16-byte cap also protects the 62-byte
                // buffer, which has room for 52 payload bytes.
                for ( byte i = 0; i < payloadLength; i ++)
                {
                    returnMessage[messageIndex + i] = payload[i]; 
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Return command field values for common commands that use the trim mechanism
        /// Helpers for some community test commands
        /// </summary>
        /// <returns></returns>
        public static byte[] cnxMaxGameVolume()
        {
            return cnxCommandCreate(CnxCommandType.GameVolume, new byte[] { 0, 0, 0, 0 });
        }

        public static byte[] cnxMaxChatVolume()
        {
            return cnxCommandCreate(CnxCommandType.ChatVolume, new byte[] { 0, 0, 0, 0 });
        }

        public static byte[] cnxSuperHumanHearingOff()
        {
            return cnxCommandCreate(CnxCommandType.SuperHumanHearing, new byte[] { 0x3, 0, 0, 0 });
        }

        public static byte[] cnxChatBoostOff()
        {
            return cnxCommandCreate(CnxCommandType.ChatBoost, new byte[] { 0x0, 0, 0, 0 });
        }

        public static byte[] cnxSurroundStereoMode()
        {
            return cnxCommandCreate(CnxCommandType.RoomModel, new byte[] { 0x3, 0, 0, 0 });
        }

		// Mic path always unmute for factory test
		public static byte[] cnxMicPathUnMute()
		{
			return cnxCommandCreate(CnxCommandType.MicGain, new byte[] { 0, 0, 0, 0 });
		}

		public static byte[] cnxDisableNoiseGate()
		{
			return cnxCommandCreate(CnxCommandType.NoiseGate, new byte[] { 0, 0, 0, 0 });
		}
		#region avr commands




		/// <summary>
		/// Reset device
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static byte[] avrReset(this TestDevice device)
        {
            byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;

            returnMessage[messageIndex++] = (byte)(0xFF);
            returnMessage[messageIndex++] = (byte)(0x02);
            returnMessage[messageIndex++] = (byte)(0x00);
            returnMessage[messageIndex++] = (byte)(0x05);

            return device.avrCmdFormatForDevice(returnMessage, AVR_USB_MESSAGE_LENGTH / 16);
        }

        /// <summary>
        /// PIC32WinUsb devices use a 7-byte form with their own prefix. Other devices use the
        /// 5-byte form. Both end with 0x70 and then 1 for on; the power-off method sends 0 instead.
        /// </summary>
        public static byte[] avrApplicationPowerOn(this TestDevice device)
        {
            byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;

			if (device.Processor == TestDevice.McuType.PIC32WinUsb)
			{
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x19);
				returnMessage[messageIndex++] = (byte)(0x12);
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x3);
				returnMessage[messageIndex++] = (byte)(0x70);
				returnMessage[messageIndex++] = (byte)(0x01);
			}
			else
			{
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x05);
				returnMessage[messageIndex++] = (byte)(0x00);
				returnMessage[messageIndex++] = (byte)(0x70);
				returnMessage[messageIndex++] = (byte)(0x01);

			}
			// The length passed is the number of bytes actually written (7 or 5), and the PIC
			// wrapper copies exactly that many.
			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
        }

        /// <summary>
        /// This is likely wrong for the ways things work today
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static byte[] avrApplicationPowerOff(this TestDevice device)
        {
			byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
			uint messageIndex = 0;

			if (device.Processor == TestDevice.McuType.PIC32WinUsb)
			{
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x19);
				returnMessage[messageIndex++] = (byte)(0x12);
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x3);
				returnMessage[messageIndex++] = (byte)(0x70);
				returnMessage[messageIndex++] = (byte)(0x00);
			}
			else
			{
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x05);
				returnMessage[messageIndex++] = (byte)(0x00);
				returnMessage[messageIndex++] = (byte)(0x70);
				returnMessage[messageIndex++] = (byte)(0x00);
			}

			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
		}

		// memory peek is opcode 129
		public static byte[] avrMemoryPeekCommand(this TestDevice device, ushort memoryAddress, byte length)
		{
			byte[] result = new byte[AVR_USB_MESSAGE_LENGTH];
			uint messageIndex = 0;

			// Guard against too large a request - there is no need to support anything more
			if (length > CNX_COMMAND_PAYLOAD_LENGTH_MAX)
			{
				return null;
			}

			// General Command - extended
			// 0 to 2 bytes in is the length.

			result[messageIndex++] = (byte)(0xFF);
			result[messageIndex++] = (byte)(0x05);
			result[messageIndex++] = (byte)(0x00);

			result[messageIndex++] = (byte)(0xFD); // DSP extended general command

			result[messageIndex++] = device.avrCommandModuleSource();     //App( byte)SendCmd.CmdModuleId_Appication   
			result[messageIndex++] = (byte)(0x00);

			result[messageIndex++] = (byte)(0x00); // May not be speicifically be MAC or APP module

			result[messageIndex++] = (byte)(0x05);

			result[messageIndex++] = (byte)(0x81); // peek memory opcode

			// Assembling the Mic gain command requires shifting the actual address into this byte array.
			// This may be different between systems - keep an eye on it.
			result[messageIndex++] = (byte)((UInt16)(memoryAddress & 0xFF));
			result[messageIndex++] = (byte)(((UInt16)(memoryAddress >> 8)) & 0xFF);
			result[messageIndex++] = length;

			// Swap in DIAGEX form, if needed

			return device.avrCmdFormatForDevice(result, 0xC);
		}

		// memory poke
		public static byte[] avrMemoryPokeCommand(this TestDevice device, ushort memoryAddress, byte[] data)
		{
			byte[] result = new byte[AVR_USB_MESSAGE_LENGTH];
			uint messageIndex = 0;

			// Guard against too large a request - there is no need to support anything more
			if ((data == null) || (data.Length > 20))
			{
				return null;
			}

			// This is always a really simple message
			result[messageIndex++] = (byte)(0xFF);
			// Bytes 1 and 7 both grow with the data length. Keep them in step with the length
			// passed to avrCmdFormatForDevice when changing the layout.
			result[messageIndex++] = (byte)(data.Length+4+5);
			result[messageIndex++] = (byte)(0x00);
			
			result[messageIndex++] = (byte)(0xff); 
			result[messageIndex++] = (byte)(0x04); 

			result[messageIndex++] = (byte)(0x00); 
			result[messageIndex++] = (byte)(0x00); 
			result[messageIndex++] = (byte)(data.Length + 4); // ? PIC and Cypress them test suggest this message length but who knows for sure

			result[messageIndex++] = (byte)(0x00);  // Set memory command

			// Assembling the Mic gain command requires shifting the actual address into this byte array.
			// This may be different between systems - keep an eye on it.
			result[messageIndex++] = (byte)((UInt16)(memoryAddress & 0xFF));
			result[messageIndex++] = (byte)(((UInt16)(memoryAddress >> 8)) & 0xFF);
			// The data bytes are copied into this message, so a caller may reuse and change its
			// data array after the call.
			for (UInt32 i=0;i<data.Length;i++)
			{
				result[messageIndex++] = (data[i]);
			}

			// Swap in DIAGEX form, if needed
			return device.avrCmdFormatForDevice(result, (byte)(11+data.Length));
		}

		/// <summary>
		/// Return secondary WPT battery state
		/// </summary>
		/// <returns></returns>
		public static byte[] avrBatmanGetBattState(this TestDevice device)
        {
			byte[] result = new byte[AVR_USB_MESSAGE_LENGTH];
			uint messageIndex = 0;

			// General Command - extended

			result[messageIndex++] = (byte)(0xFF);
			result[messageIndex++] = (byte)(0x07);
			result[messageIndex++] = (byte)(0x00);

			result[messageIndex++] = (byte)(0xFD); // DSP extended general command

			result[messageIndex++] = device.avrCommandModuleSource();     //App( byte)SendCmd.CmdModuleId_Appication 
			result[messageIndex++] = (byte)(0x0C);

			result[messageIndex++] = (byte)(0x00); // May not be speicifically be MAC or APP module

			result[messageIndex++] = (byte)(0x02);   // Ext 0x02
			result[messageIndex++] = (byte)(0x01);

			// Swap in DIAGEX form, if needed
			return device.avrCmdFormatForDevice(result, (byte)messageIndex);
        }


        /// <summary>
        /// Stop the item on charge pad from charging
        /// </summary>
        /// <returns></returns>
        public static byte[] avrBatmanStopCharger(this TestDevice device)
        {
			byte[] result = new byte[AVR_USB_MESSAGE_LENGTH];
			uint messageIndex = 0;

			// General Command - extended

			result[messageIndex++] = (byte)(0xFF);
			result[messageIndex++] = (byte)(0x08);
			result[messageIndex++] = (byte)(0x00);

			result[messageIndex++] = (byte)(0xFF); // APP extended general command  (the difference with preceding command is '2')

			result[messageIndex++] = (byte)(0x04);
			result[messageIndex++] = (byte)(0x0C);

			result[messageIndex++] = (byte)(0x00); // May not be speicifically be MAC or APP module

			result[messageIndex++] = (byte)(0x03);   
			result[messageIndex++] = (byte)(0x02);

			result[messageIndex++] = 0x00;     // STOP!

			// Swap in DIAGEX form, if needed
			return device.avrCmdFormatForDevice(result, (byte)messageIndex);
        }

        /// <summary>
        /// Let the item on charge pad charge
        /// </summary>
        /// <returns></returns>
        public static byte[] avrBatmanEnableCharger(this TestDevice device)
        {
			byte[] result = new byte[AVR_USB_MESSAGE_LENGTH];
			uint messageIndex = 0;

			// General Command - extended

			result[messageIndex++] = (byte)(0xFF);
			result[messageIndex++] = (byte)(0x08);
			result[messageIndex++] = (byte)(0x00);

			result[messageIndex++] = (byte)(0xFF); // APP extended general command  (the difference with preceding command is '2')

			result[messageIndex++] = (byte)(0x04);
			result[messageIndex++] = (byte)(0x0C);

			result[messageIndex++] = (byte)(0x00); // May not be speicifically be MAC or APP module

			result[messageIndex++] = (byte)(0x03);
			result[messageIndex++] = (byte)(0x02);

			result[messageIndex++] = 0x01;     // GO!

			// Swap in DIAGEX form, if needed
			return device.avrCmdFormatForDevice(result, (byte)messageIndex);
		}

		public static byte[] avrPairCancel(this TestDevice device)
		{
			byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
			uint messageIndex = 0;

			returnMessage[messageIndex++] = (byte)(0xFF);
			returnMessage[messageIndex++] = (byte)(0x02);
			returnMessage[messageIndex++] = (byte)(0x00);
			returnMessage[messageIndex++] = (byte)(0x49);

			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
		}

		/// <summary>
		/// PIC32WinUsb uses the 6-byte prefixed form. Other devices use the plain 4-byte general
		/// command with opcode 0x40.
		/// </summary>
		public static byte[] avrPairStart(this TestDevice device)
		{
			byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
			uint messageIndex = 0;

			if (device.Processor == TestDevice.McuType.PIC32WinUsb)
			{
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x19);
				returnMessage[messageIndex++] = (byte)(0x12);
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x02);
				returnMessage[messageIndex++] = (byte)(0x40);
			}
			else
			{
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x02);
				returnMessage[messageIndex++] = (byte)(0x00);
				returnMessage[messageIndex++] = (byte)(0x40);
			}

			// Swap in DIAGEX form, if needed
			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
		}

        /// <summary>
        /// Code taken from HCK android program, the returned message is constructed using hex numbers from
        /// wireshark sniffing
        /// 
        /// The command itself can't change, but the implementation might have been different. There's a chance
        /// there was no handshake that occurred ahead of this message (even though wireshark suggests there is
        /// for the headset that was tested)
        /// 
        /// The return value string can provided means to clear the audio context that are defined 
        /// in a headset
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static byte[] avrAudioHeadsetToDefaultFlatPreset(this TestDevice device)
        {
            byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;

            returnMessage[messageIndex++] = (byte)(0xFF);
            returnMessage[messageIndex++] = (byte)(0x04);
            returnMessage[messageIndex++] = (byte)(0x00);
            returnMessage[messageIndex++] = (byte)(0xe3);
            returnMessage[messageIndex++] = (byte)(0x03);

			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
		}

        public static byte[] avrHeadsetDefaultsSave(this TestDevice device)
        {
            byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;

            // This message seems to have never changed going back to the birth of the 5 mute testing

            returnMessage[messageIndex++] = (byte)(0xFF);
            returnMessage[messageIndex++] = (byte)(0x02);
            returnMessage[messageIndex++] = (byte)(0x00);
            returnMessage[messageIndex++] = (byte)(0x6B);

			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
		}

        /// <summary>
        /// This message seems to set up some RF channel stuff prior to conducting a scan to see what channels
        /// are available.
        ///
        /// Reverse engineering from Wireshark logs as opposed to coming straight from the SDK.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="channel"></param>
        public static byte[] avrRfFixedChannelSetup(this TestDevice device, byte channel)
        {
            byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;

			if (device.Processor == TestDevice.McuType.PIC32WinUsb)
			{
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x19);
				returnMessage[messageIndex++] = (byte)(0x0B);
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x07);
				returnMessage[messageIndex++] = (byte)(0x01);
				returnMessage[messageIndex++] = (byte)(0x01);
				returnMessage[messageIndex++] = channel;  
				returnMessage[messageIndex++] = (byte)(0x00);
				returnMessage[messageIndex++] = (byte)(0x01);
				returnMessage[messageIndex++] = (byte)(0x00);

			}
			else
			{
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x0C);
				returnMessage[messageIndex++] = (byte)(0x00);
				returnMessage[messageIndex++] = (byte)(0xFF);
				returnMessage[messageIndex++] = (byte)(0x04);
				returnMessage[messageIndex++] = (byte)(0x0B);
				returnMessage[messageIndex++] = (byte)(0x00);
				returnMessage[messageIndex++] = (byte)(0x07);
				returnMessage[messageIndex++] = (byte)(0x01);
				returnMessage[messageIndex++] = (byte)(0x01);
				returnMessage[messageIndex++] = channel;  // Was seen  '9'
				returnMessage[messageIndex++] = (byte)(0x00);
				returnMessage[messageIndex++] = (byte)(0x01);
				returnMessage[messageIndex++] = (byte)(0x00);
			}

			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
		}

		// Helper to force a consistent modulation setting
		public static List<byte[]> avrRfContinuousTransmitEnable(this TestDevice device, bool useModulation)
		{
			var returnList = new List<byte[]>();
			// May not need the next three commands
			byte[] payload = new byte[1];

			// This may be a one time thing, it should 'stick'
			// Set timer
			payload[0] = 0x42;
			returnList.Add(device.avrMemoryPokeCommand(0xF4B0, payload));

			payload[0] = 0x00;
			returnList.Add(device.avrMemoryPokeCommand(0xF402, payload));
			payload[0] = 0x0;
			returnList.Add(device.avrMemoryPokeCommand(0xF403, payload));
			payload[0] = 0x00;
			returnList.Add(device.avrMemoryPokeCommand(0xF401, payload));
			payload[0] = 0x00;
			returnList.Add(device.avrMemoryPokeCommand(0xF404, payload)); 
			payload[0] = 0x20;
			returnList.Add(device.avrMemoryPokeCommand(0xF401, payload));
			payload[0] = 0x80;
			returnList.Add(device.avrMemoryPokeCommand(0xF404, payload));
			payload[0] = 0x81;
			returnList.Add(device.avrMemoryPokeCommand(0xF406, payload));

			payload[0] = 0x90;
			returnList.Add(device.avrMemoryPokeCommand(0xF3CB, payload));
			payload[0] = 0xff;
			returnList.Add(device.avrMemoryPokeCommand(0xF401, payload));
			payload[0] = 0xff;
			returnList.Add(device.avrMemoryPokeCommand(0xF40B, payload));

			// This prepares the RF block for a continuous transmit (useful for test purposes)
			// Set RF to continuous TX mode
			if (useModulation)
			{
				payload[0] = 0x00;
				returnList.Add(device.avrMemoryPokeCommand(0xF010, payload));
			}
			else
			{
			payload[0] = 0xFF;
			returnList.Add(device.avrMemoryPokeCommand(0xF012, payload));
			payload[0] = 0xFF;
			returnList.Add(device.avrMemoryPokeCommand(0xF013, payload));
			payload[0] = 0x0A;
			returnList.Add(device.avrMemoryPokeCommand(0xF010, payload));
			}

			return returnList;
		}

 		// RF antenna diversity ... two possible values here
		// '80' for main antenna, '81' for second, '0' for auto mode.
		public static byte[] avrRfAntennaDiversitySetup(this TestDevice device, byte antenna)
		{
			byte[] payload = new byte[1];
			
			if (antenna == 0)
			{
				payload[0] = 0x80;
				return device.avrMemoryPokeCommand(0xF3CA, payload);
			}
			else if (antenna == 1)
			{
				payload[0] = 0x81;
				return device.avrMemoryPokeCommand(0xF3CA, payload);
			}
			else
			{
				payload[0] = 0x0;
				return device.avrMemoryPokeCommand(0xF3CA, payload);
			}
		}

		// Set RF power level
		public static byte[] avrRfSetTxPower(this TestDevice device, byte powerLevel)
		{
			byte[] payload = new byte[1];

			// 0x1F = 31 or the full available range.  
			// RF power level - tested unreasonably high power damages headset and/or sets off the hardware battery monitor
			if (powerLevel > 31)
				payload[0] = 31;
			else
				payload[0] = powerLevel;

			return device.avrMemoryPokeCommand(0xF3D3, payload);
		}


		/// <summary>
		/// Get the MAC address.
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static byte[] avrMacGetMACState(this TestDevice device)
		{
			UInt16 ReadAddress = 0;
			// CNX and AvrTx read from 0xC6AA. Other processors read from 47000 decimal, which is
			// 0xB798. One byte is requested.
			if (TestDevice.McuType.CNX == device.Processor || TestDevice.McuType.AvrTx == device.Processor)
			{
				// eK0555
				ReadAddress = 0xC6AA;
			}
			else
			{
				ReadAddress = 47000;
			}

			return device.avrMemoryPeekCommand(ReadAddress, 1);
		}

		public static byte[] avrSystemDeviceIdGet(this TestDevice device)
		{
			UInt16 ReadAddress = 0;
			// CNX and AvrTx read from 0xC0D4. Other processors read from 45330 decimal, which is
			// 0xB112. Four bytes are requested.
			if (TestDevice.McuType.CNX == device.Processor || TestDevice.McuType.AvrTx == device.Processor)
			{
				// eK3182
				ReadAddress = 0xC0D4;
			}
			else
			{
				ReadAddress = 45330;
			}

			return device.avrMemoryPeekCommand(ReadAddress, 4);
		}

		/// <summary>
		/// intended for pre-scan profiling
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static byte[] avrApplicationQueryFirmwareVersion(this TestDevice device)
        {
            byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;

            returnMessage[messageIndex++] = (byte)(0xFF);
            returnMessage[messageIndex++] = (byte)(0x0A);
            returnMessage[messageIndex++] = (byte)(0x00);

            returnMessage[messageIndex++] = (byte)(0xFD);

            returnMessage[messageIndex++] = device.avrCommandModuleSource();
            returnMessage[messageIndex++] = (byte)(0x07);

            returnMessage[messageIndex++] = (byte)(0x00);

            returnMessage[messageIndex++] = (byte)(0x05);
            returnMessage[messageIndex++] = (byte)(0x02);
            returnMessage[messageIndex++] = (byte)(0x05);

            return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
        }

        /// <summary>
        /// The vast majority of commands take this form, where the command goes in location 3 and there is no options
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="opCode"></param>
        public static byte[] avrGeneralNormalCommand(this TestDevice device, byte opCode)
        {
            byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;

            returnMessage[messageIndex++] = (byte)(0xFF);
            returnMessage[messageIndex++] = (byte)(0x02);
            returnMessage[messageIndex++] = (byte)(0x00);
            returnMessage[messageIndex++] = opCode;

			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
		}

		/// <summary>
		/// The vast majority of commands take this form, where the command goes in location 3 
		///
		/// In some cases an option is added within the 2 byte command
		/// </summary>
		/// <param name="device"></param>
		/// <param name="opCode"></param>
		public static byte[] avrGeneralNormalCommandWithOption(this TestDevice device, byte opCode, byte optional)
        {
            byte[] returnMessage = new byte[AVR_USB_MESSAGE_LENGTH];
            uint messageIndex = 0;

            returnMessage[messageIndex++] = (byte)(0xFF);
            returnMessage[messageIndex++] = (byte)(0x03);
            returnMessage[messageIndex++] = (byte)(0x00);
            returnMessage[messageIndex++] = opCode;
            returnMessage[messageIndex++] = optional;

			return device.avrCmdFormatForDevice(returnMessage, (byte)messageIndex);
		}

        /// <summary>
        /// Wrap an AVR command in the form the device expects
        /// </summary>
        /// <param name="device"></param>
        /// <param name="avrCommand"></param>
        /// <param name="avrCommandLength"></param>
        /// <returns></returns>
        public static byte[] avrCmdFormatForDevice(this TestDevice device, byte[] avrCommand, byte avrCommandLength)
        {
            if (TestDevice.McuType.PIC32WinUsb == device.Processor)
            {
                uint messageIndex = 0;
                byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];
                returnMessage[messageIndex++] = DIAGEX_AVR_EXTENDED_COMMAND;
                returnMessage[messageIndex++] = 4;
                returnMessage[messageIndex++] = 6;
                returnMessage[messageIndex++] = 0;
                // The length byte sits at index 4, and the command starts at index 5.
                returnMessage[messageIndex++] = avrCommandLength;
                for (ushort i = 0; i < avrCommandLength; i++)
                {
                    returnMessage[messageIndex++] = avrCommand[i];
                }
                return returnMessage;
            }
            else if (TestDevice.McuType.CNX == device.Processor)
            {             
                // Embedd in the CNX CNX message, which is cool but maybe weird for regular CNX old-timers
                return cnxCommandCreate(CnxCommandType.AvrTest, avrCommand);
            }
            else
            {
                return avrCommand;
            }
        }

        #endregion avr commands

        #region pic_cmds 
        enum DiagExDst
        {
            Headset = 0x3,
            Base = 0x4,
        };

        enum DiagExSrc
        {
            Headset = 0x1,
            Base = 0x6,
            
        }; 

        /// <summary>
        /// This is just a helper for building regularish Diagex verbs
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static DiagExDst picDiagExDst(this TestDevice device)
        {
            // DiagExDst is the packet direction from test system to device:
            // 0x3 = DIAGEX_DST_HEADSET
            // 0x4 = DIAGEX_DST_BASE ... dongle is base, hence Base

            // The enums became redundant with the TestDevice class, but use was widespread so I didn't want to change
            // the handling.
            DiagExDst returnDst;
            if (TestDevice.ProductType.Headset == device.Configuration)
            {
                returnDst = DiagExDst.Headset;
            }
            else
            {
                returnDst = DiagExDst.Base;
            }

            return returnDst;
        }

        /// <summary>
        /// Headset configuration maps to source 1, and every other configuration maps to 6. Keep
        /// this in step with picDiagExDst.
        /// </summary>
        private static DiagExSrc picDiagExSrc(this TestDevice device)
        {
            // DiagExSrc is the packet source going to device.  When going to the headset, 
            // the test system sends 0x06 (USB connection to base) and for the ctive headset 0x01

            DiagExSrc returnSrc;
            if (TestDevice.ProductType.Headset == device.Configuration)
            {
                returnSrc = DiagExSrc.Headset;
            }
            else
            {
                returnSrc = DiagExSrc.Base;
            }

            return returnSrc;
        }

        /// <summary>
        /// A command that doesn't have ordinary DIAGEX related headers
        /// </summary>
        public static byte[] picQueryVersion()
        {
            byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

            returnMessage[0] = (byte)(0x0B);
            returnMessage[1] = (byte)(0x11);

            return returnMessage;
        }

		/// <summary>
		/// Query the Bluetooth version
		/// </summary>
		/// <param name="device"></param>
		public static byte[] picQueryBluetoothVersion(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xD8);
			returnMessage[1] = (byte)(device.picDiagExDst());
			returnMessage[2] = (byte)(device.picDiagExSrc());
			returnMessage[3] = (byte)(0x00);
			returnMessage[4] = (byte)(0x00);
			returnMessage[6] = (byte)(0x00);

			return returnMessage;
		}

		public static byte[] picResetDevice()
        {
            byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

            returnMessage[0] = (byte)(0x26);

            return returnMessage;
        }

        public static byte[] picResetToUSBAudioTestMode(this TestDevice device)
        {
            byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

            returnMessage[0] = (byte)(0xA1);
            returnMessage[1] = (byte)(device.picDiagExDst());
            returnMessage[2] = (byte)(device.picDiagExSrc());
            returnMessage[3] = (byte)(0x00);
            returnMessage[4] = (byte)(0x00);
            returnMessage[6] = (byte)(0x00);

            return returnMessage;
        }

		public static byte[] picRfHighPowerTestMode(this TestDevice device, int channel, int power)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xB9);
			returnMessage[1] = (byte)(device.picDiagExDst());
			returnMessage[2] = (byte)(device.picDiagExSrc());
			returnMessage[3] = (byte)(0x00);
			// Channel and power are sent big-endian as 16-bit values; channel 300 becomes 01 2C.
			// This is the opposite byte order from the AVR address fields. Values outside 0..65535
			// lose their upper bits.
			returnMessage[4] = (byte)((channel >> 8));
			returnMessage[5] = (byte)((channel & 0xFF));
			returnMessage[6] = (byte)((power >> 8)); // Power level
			returnMessage[7] = (byte)((power & 0xFF));
			return returnMessage;
		}

		/// <summary>
		/// Instructs headset to start automatic pend/enroll usuing RF scanning/searching
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static byte[] picRfStartEnroll(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			// Shares opcode 0xB9 with the high-power test and link status. Byte 3 selects the
			// action: 0 for test mode, 1 for enroll, 2 for link status.
			returnMessage[0] = (byte)(0xB9);
			returnMessage[1] = (byte)(device.picDiagExDst());
			returnMessage[2] = (byte)(device.picDiagExSrc());
			returnMessage[3] = (byte)(0x01);
			returnMessage[4] = (byte)(0x00);
			returnMessage[5] = (byte)(0x00);
			returnMessage[6] = (byte)(0x00);
			returnMessage[7] = (byte)(0x00);

			return returnMessage;
		}

		/// <summary>
		/// Get the RF link status.
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static byte[] picRfGetLinkStatus(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xB9);
			returnMessage[1] = (byte)(device.picDiagExDst());
			returnMessage[2] = (byte)(device.picDiagExSrc());
			returnMessage[3] = (byte)(0x02);
			returnMessage[4] = (byte)(0x00);
			returnMessage[5] = (byte)(0x00);
			returnMessage[6] = (byte)(0x00);
			returnMessage[7] = (byte)(0x00);

			return returnMessage;
		}


		/// <summary>
		/// Check the battery voltage.
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static byte[] picBatteryVoltageCheck(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			// Always comes after before RF or Bluetooth Link Check
			returnMessage[0] = (byte)(0x8A);
			returnMessage[1] = (byte)(device.picDiagExDst());
			returnMessage[2] = (byte)(device.picDiagExSrc());
			// Commands below          
			returnMessage[3] = (byte)(0x00);
			returnMessage[4] = (byte)(0x00);
			returnMessage[5] = (byte)(0x00);
			returnMessage[6] = (byte)(0x00);
			returnMessage[7] = (byte)(0x00);

			return returnMessage;
		}


		/// <summary>
		/// Set the audio paths to flat.
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static byte[] picAudioPathsToFlat(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			// Command on it's own?
			returnMessage[0] = (byte)(0xB2);
			returnMessage[1] = (byte)(device.picDiagExDst());
			returnMessage[2] = (byte)(device.picDiagExSrc());
			returnMessage[3] = (byte)(0x14);
			returnMessage[4] = (byte)(0x00);
			returnMessage[6] = (byte)(0x00);

			return returnMessage;
		}

		#region PIC general commands

		/// <summary>
		/// A generic 0xA1 message with the five body bytes supplied by the caller.
		/// picResetToUSBAudioTestMode and picGetAppSettings are fixed cases of the same opcode.
		/// </summary>
		public static byte[] picDiagExApplicationCommand(this TestDevice device, byte byte3, byte byte4, byte byte5, byte byte6, byte byte7)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xA1);
			returnMessage[1] = (byte)(device.picDiagExDst());
			returnMessage[2] = (byte)(device.picDiagExSrc());
			returnMessage[3] = byte3;
			returnMessage[4] = byte4;
			returnMessage[5] = byte5;
			returnMessage[6] = byte6;
			returnMessage[7] = byte7;

			return returnMessage;
		}


		public static byte[] picDiagExPowerOn(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0x92);
			returnMessage[1] = (byte)device.picDiagExDst();
			returnMessage[2] = (byte)device.picDiagExSrc();
			returnMessage[3] = (byte)(0x00);

			return returnMessage;
		}

		public static byte[] picDiagExPowerOff(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0x93);
			returnMessage[1] = (byte)device.picDiagExDst();
			returnMessage[2] = (byte)device.picDiagExSrc();
			returnMessage[3] = (byte)(0x00);

			return returnMessage;
		}

		public static byte[] picReadButtonData()
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0x0B);
			returnMessage[1] = (byte)(0x22);

			return returnMessage;
		}

		/// <summary>
		/// Hybrid
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static byte[] picSecuritySelf(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xB5);
			returnMessage[1] = (byte)device.picDiagExDst();
			returnMessage[2] = (byte)device.picDiagExSrc();

			return returnMessage;
		}

		// PIC headsets and dongles can have front or rear mics settings.
		public static byte[] picFrontMicOnly(this TestDevice device)
		{
			// Byte 3 selects the mic path: 0x10 for front and 0x11 for rear. The same opcode with
			// 0x14 sets flat audio.
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xB2);
			returnMessage[1] = (byte)device.picDiagExDst();
			returnMessage[2] = (byte)device.picDiagExSrc();
			returnMessage[3] = (byte)(0x10);

			return returnMessage;
		}

		// PIC headsets and dongles can have front or rear mics settings.
		public static byte[] picRearMicOnly(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xB2);
			returnMessage[1] = (byte)device.picDiagExDst();
			returnMessage[2] = (byte)device.picDiagExSrc();
			returnMessage[3] = (byte)(0x11);

			return returnMessage;
		}


		public static byte[] picBluetoothPair(this TestDevice device)
        {
            byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

            returnMessage[0] = (byte)(0xD5);
            returnMessage[1] = (byte)(device.picDiagExDst());
            returnMessage[2] = (byte)(device.picDiagExSrc());
            returnMessage[3] = (byte)(0x00);

            return returnMessage;
        }

		public static byte[] picBluetoothGetLinkStatus(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xD6);
			returnMessage[1] = (byte)device.picDiagExDst();
			returnMessage[2] = (byte)device.picDiagExSrc();
			returnMessage[3] = (byte)(0x00);

			return returnMessage;
		}

		public static byte[] picBluetoothGetMacAddress(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xD7);
			returnMessage[1] = (byte)device.picDiagExDst();
			returnMessage[2] = (byte)device.picDiagExSrc();
			returnMessage[3] = (byte)(0x00);

			return returnMessage;
		}
		#endregion 

		#region PIC Diagex App  Command Set

		public static byte[] picGetAppSettings(this TestDevice device)
		{
			byte[] returnMessage = new byte[PIC_USB_MESSAGE_LENGTH];

			returnMessage[0] = (byte)(0xA1);
			returnMessage[1] = (byte)(device.picDiagExDst());
			returnMessage[2] = (byte)(device.picDiagExSrc());

			// No specific need to parse or use the response - should match string values sent by factory
			returnMessage[3] = (byte)(0x20);// READ_SETTINGS_INFO

			return returnMessage;
		}

		#endregion
		#endregion pic_cmds


	}
}
