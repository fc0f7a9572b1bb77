/*
 * Defines the message kinds and payload classes used with MessageHelperEventHandler. That handler
 * passes the sender, the TestDevice, a Type value, a payload as object, and a log string. Most
 * nested classes only hold values; BatteryMessage also decodes raw device bytes, picking a byte
 * layout by the device's processor type.
 */
using System;
using GARRILIX;

namespace RenneVel
{
    public class MessageHelper
    {
        /// <summary>
        /// Names which event occurred. Because the handler receives its payload as object,
        /// receivers cast messageObject according to this value.
        /// </summary>
        public enum Type
        {
            Version,
            BluetoothVersion,
            GetLinkStatus,
            GetBatteryState,
            SetBatteryCharger,
            Voltage,
            PairDevicesComplete,
            AudioTestModeComplete,
            AudioCommandComplete,
            RFHighPowerComplete,
            DeviceConnect,
            DeviceDisconnect,
            ListeningTestComplete,
            PowerOnComplete,
            PowerOffComplete,
            ButtonTestComplete,
            ResetComplete,
            DefaultsComplete,
            DefaultsFailInfo,
            SecurityTestComplete,
            BluetoothPairComplete,
            EnrollComplete,
            Error
        };

        public delegate void MessageHelperEventHandler(object sender, TestDevice device, Type messageType, object messageObject, String messageLog);

        public MessageHelper()
        {

        }

        /// <summary>
        /// The four byte arguments widen to int fields, so each part stays within 0 to 255.
        /// </summary>
        public class VersionMessage
        {
            public int major;
            public int minor;
            public int release;
            public int build;

            public VersionMessage(byte _major,
                    byte _minor,
                    byte _release,
                    byte _build)
            {
                major = _major;
                minor = _minor;
                release = _release;
                build = _build;
            }
        }

        public class VoltageMessage
        {
            public double[] voltages;
            /// <summary>
            /// Stores the caller's array reference, not a copy, so later changes to that array show
            /// through voltages.
            /// </summary>
            public VoltageMessage(double[] _voltages)
            {
                voltages = _voltages;
            }
        }

        public class BatteryMessage
        {
            /// <summary>
            /// Values count up from BattState_Invalid = 0, so a byte of 5 at index 9 maps to
            /// BattState_Charge. Bytes above 10 give an unnamed enum value rather than an error.
            /// </summary>
            public enum AvrBattState
            {
                BattState_Invalid = 0,
                BattState_Initialized,
                BattState_Configured,
                BattState_Idle,
                BattState_No_Battery,
                BattState_Charge,      // rapid charge
                BattState_Full,        // top off charge
                BattState_Identify,
                BattState_Timeout,
                BattState_Fault,
                BattState_Stopped,
            };
            // For AVR
            public  AvrBattState battState;
            public byte chargeState;
            public Int16 vbat;
            public Int16 pidac;
            public byte pidac_mult;
            public Int16 vterm;

            /// <summary>
            /// For AvrRx, the fields come from bytes 9 to 17 with the low byte first, so [11] =
            /// 0x10 and [12] = 0x0E give vbat 0x0E10 = 3600; this needs a response of at least 18
            /// bytes. For PIC32Hid, only vbat is read, from bytes 7 and 8. For any other processor,
            /// every field keeps its default.
            /// </summary>
            public BatteryMessage(TestDevice device, byte[] responseFromDevice)
            {
                if (TestDevice.McuType.AvrRx == device.Processor)
                {
                    battState = (BatteryMessage.AvrBattState)responseFromDevice[9];
                    chargeState = responseFromDevice[10];
                    // The cast to Int16 keeps the low 16 bits, so a high byte of 0x80 or more
                    // produces a negative value.
                    vbat = (Int16)((responseFromDevice[12] << 8) + responseFromDevice[11]);
                    pidac = (Int16)((responseFromDevice[14] << 8) + responseFromDevice[13]);
                    pidac_mult = responseFromDevice[15];
                    vterm = (Int16)((responseFromDevice[17] << 8) + responseFromDevice[16]);
                }
                else if (TestDevice.McuType.PIC32Hid == device.Processor)
                {
                    battState = BatteryMessage.AvrBattState.BattState_Invalid;
                    chargeState = 0;
                    vbat = (Int16)(responseFromDevice[7] + (responseFromDevice[8]<<8));
                    pidac = 0;
                    pidac_mult = 0;
                    vterm = 0;
                }
            }
        }

        public class LinkStatusMessage
        {
            public bool isLinked;
            public LinkStatusMessage(bool _isLinked)
            {
                isLinked = _isLinked;
            }
        }
        
        public class DefaultsMessage
        {
            public int pot1Value;
            public int pot2Value;
            public bool isLinked;
            public DefaultsMessage(int _pot1Value, int _pot2Value, bool _isLinked)
            {
                pot1Value = _pot1Value;
                pot2Value = _pot2Value;
                isLinked = _isLinked;
            }
        } 
    }
}
