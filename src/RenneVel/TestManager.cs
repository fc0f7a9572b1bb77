/*
 * Front end of the test layer: the constructor sets up the shared TestDeviceManager and forwards
 * its events, and the test actions report their outcomes on the same TestMessanger event. Because
 * InitDefaultManager keeps the first instance, a second TestManager subscribes to the existing
 * manager and its own device list is ignored.
 */
using System;
using System.Collections.Generic;

namespace RenneVel
{
    public class TestManager : MessageHelper
    {
        public event MessageHelperEventHandler TestMessanger;

        public TestManager(IEnumerable<TestDevice> _setupDeviceList)
        {
            TestDeviceManager.InitDefaultManager(_setupDeviceList);
            TestDeviceManager.DefaultManager.TestDeviceManagerEventMessage += TestEventHandler;
        }

        public enum AudioCommand : int
        {
            AudioTestAncOn = 0,
            AudioTestAncOff = 1,
            DisableAllDspTestAudioPaths = 2,
            EnableLeftAnalogInputToLeftSpeaker = 3,
            DisableLeftAnalogInputToLeftSpeaker = 4,
            EnableRightAnalogInputToRightSpeaker = 5,
            DisableRightAnalogInputToRightSpeaker = 6,
            EnableLeftANCMicToLeftSpeaker = 7,
            DisableLeftANCMicToLeftSpeaker = 8,
            EnableRightANCMicToRightSpeaker = 9,
            DisableRightANCMicToRightSpeaker = 10,
            EnableLeftANCMicToAnalogOutput = 11,
            DisableLeftANCMicToAnalogOutput = 12,
            EnableRightANCMicToAnalogOutput = 13,
            DisableRightANCMicToAnalogOutput = 14,
        }

        public enum ResetOperation : int
        {
            Normal = 0,
            SwitchToUsbAudioMode = 1,
        }

        /// <summary>
        /// Sends the reset command from picResetToUSBAudioTestMode with Write access, so AVR
        /// devices are not read back, while CNX and PIC32 replies are still checked. The result is
        /// reported as AudioTestModeComplete or Error.
        /// </summary>
        public void SetAudioTestMode(TestDevice device)
        {
            byte[] response = null;
            if (device.WriteReadVerify(device.picResetToUSBAudioTestMode(), ref response, TestDevice.TestDeviceAccess.Write))
            {
                TestEventHandler(this, device, Type.AudioTestModeComplete, null, "Audio test mode set");
            }
            else
            {
                TestEventHandler(this, device, Type.Error, null, "Audio test mode fail");
            }
        }

        /// <summary>
        /// A null device is ignored with no message; each call starts a new VersionProcess whose
        /// ResponseMessage is routed through TestMessanger.
        /// </summary>
        public void StartVersionProcess(TestDevice device)
        {
            if (device == null)
            {
                return;
            }

            VersionProcess versionProcess = new VersionProcess(device);
            versionProcess.ResponseMessage += TestEventHandler;
            versionProcess.Start();
        }

        /// <summary>
        /// Relays messages on TestMessanger; with no subscriber they are dropped.
        /// </summary>
        private void TestEventHandler(object sender, TestDevice device, Type messageType, object messageObject, string messageLog)
        {
            TestMessanger?.Invoke(sender, device, messageType, messageObject, messageLog);
        }

     }
}
