using System;

namespace RenneVel
{
    /// <summary>
    /// Asks one test device for its firmware version and reports the answer on ResponseMessage.
    /// </summary>
    class VersionProcess : MessageHelper
    {
        /// <summary>
        /// An AVR reply repeats the bytes of the command it answers; the version follows them.
        /// </summary>
        private const int AVR_VERSION_REPLY_OFFSET = 10;
        private readonly TestDevice device;

        public event MessageHelperEventHandler ResponseMessage;

        public VersionProcess(TestDevice _device)
        {
            device = _device;
        }

        /// <summary>
        /// Raises ResponseMessage once, with Type.Version and a VersionMessage or with Type.Error.
        /// </summary>
        public void Start()
        {
            byte[] response = null;

            if (!device.WriteReadVerify(device.avrApplicationQueryFirmwareVersion(), ref response,
                TestDevice.TestDeviceAccess.Read) || (response == null))
            {
                Report(Type.Error, null, "Version read fail");
                return;
            }

            VersionMessage version = new VersionMessage(response[AVR_VERSION_REPLY_OFFSET],
                response[AVR_VERSION_REPLY_OFFSET + 1], response[AVR_VERSION_REPLY_OFFSET + 2],
                response[AVR_VERSION_REPLY_OFFSET + 3]);
            Report(Type.Version, version, "Version " + version.major + "." + version.minor + "." +
                version.release + "." + version.build);
        }

        private void Report(Type messageType, object messageObject, string messageLog)
        {
            MessageHelperEventHandler handler = ResponseMessage;
            if (handler != null)
            {
                handler(this, device, messageType, messageObject, messageLog);
            }
        }
    }
}
