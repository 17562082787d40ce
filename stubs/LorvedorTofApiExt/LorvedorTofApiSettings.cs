// Stands in for the camera library LorvedorTofApiExt and its device: the API's settings, the
// connection choices connect() uses and the device state the windows show.
using System;
using System.Net;
using Lorvedor.Settings;
using LorvedorTofApiExt.C;

namespace LorvedorTofApiExt
{
    public class LorvedorTofApiSettings : Settings
    {
        public LorvedorTofApiSettings()
        {
            collectProperties();
        }

        /// <summary>
        /// Reads an interface type from its display name (as getName gives it) or its member name.
        /// </summary>
        private static InterfaceType parseInterfaceType(string text)
        {
            foreach (InterfaceType type in Enum.GetValues(typeof(InterfaceType)))
            {
                if (string.Equals(LorvedorTofApiExt.getName(type), text.Trim(), StringComparison.OrdinalIgnoreCase))
                    return type;
            }
            return (InterfaceType)Enum.Parse(typeof(InterfaceType), text, true);
        }

        #region Connection

        protected SettingEnumString<InterfaceType> configInterfaceType_ = new SettingEnumString<InterfaceType>(InterfaceType.ethernet, InterfaceType.ethernet, LorvedorTofApiExt.getName, parseInterfaceType);
        [Persistent] public string ConfigInterfaceType { get => configInterfaceType_.targetVal; set => configInterfaceType_.setTarget(value, nameof(ConfigInterfaceType)); }
        [Validated] public InterfaceType configInterfaceType { get => configInterfaceType_.sourceVal; set => configInterfaceType_.setSource(value, nameof(configInterfaceType)); }

        protected SettingStringString configBltstreamFilename_ = new SettingStringString(null);
        [Persistent] public string ConfigBltstreamFilename { get => configBltstreamFilename_.targetVal; set => configBltstreamFilename_.setTarget(value, nameof(ConfigBltstreamFilename)); }
        [Validated] public string configBltstreamFilename { get => configBltstreamFilename_.sourceVal; set => configBltstreamFilename_.setSource(value, nameof(configBltstreamFilename)); }

        /// <summary>
        /// The simulated Ethernet devices answer on this machine, so the addresses default to it.
        /// </summary>
        protected SettingObjectString<IPAddress> configDeviceIpAddr_ = new SettingObjectString<IPAddress>(IPAddress.Loopback, null);
        [Persistent] public string ConfigDeviceIpAddr { get => configDeviceIpAddr_.targetVal; set => configDeviceIpAddr_.setTarget(value, nameof(ConfigDeviceIpAddr)); }
        [Validated] public IPAddress configDeviceIpAddr { get => configDeviceIpAddr_.sourceVal; set => configDeviceIpAddr_.setSource(value, nameof(configDeviceIpAddr)); }

        /// <summary>
        /// Where the device streams its frames to; empty connects the control interface only.
        /// </summary>
        protected SettingObjectString<IPAddress> configUdpDataIpAddr_ = new SettingObjectString<IPAddress>(IPAddress.Loopback, null);
        [Persistent] public string ConfigUdpDataIpAddr { get => configUdpDataIpAddr_.targetVal; set => configUdpDataIpAddr_.setTarget(value, nameof(ConfigUdpDataIpAddr)); }
        [Validated] public IPAddress configUdpDataIpAddr { get => configUdpDataIpAddr_.sourceVal; set => configUdpDataIpAddr_.setSource(value, nameof(configUdpDataIpAddr)); }

        protected SettingNumberString<ushort> configUdpDataPort_ = new SettingNumberString<ushort>(10002, 0, 0, 65535);
        [Persistent] public string ConfigUdpDataPort { get => configUdpDataPort_.targetVal; set => configUdpDataPort_.setTarget(value, nameof(ConfigUdpDataPort)); }
        [Validated] public ushort configUdpDataPort { get => configUdpDataPort_.sourceVal; set => configUdpDataPort_.setSource(value, nameof(configUdpDataPort)); }

        protected SettingNumberString<ushort> configUdpControlOutPort_ = new SettingNumberString<ushort>(10003, 0, 0, 65535);
        [Persistent] public string ConfigUdpControlOutPort { get => configUdpControlOutPort_.targetVal; set => configUdpControlOutPort_.setTarget(value, nameof(ConfigUdpControlOutPort)); }
        [Validated] public ushort configUdpControlOutPort { get => configUdpControlOutPort_.sourceVal; set => configUdpControlOutPort_.setSource(value, nameof(configUdpControlOutPort)); }

        protected SettingNumberString<ushort> configTcpControlPort_ = new SettingNumberString<ushort>(10001, 0, 0, 65535);
        [Persistent] public string ConfigTcpControlPort { get => configTcpControlPort_.targetVal; set => configTcpControlPort_.setTarget(value, nameof(ConfigTcpControlPort)); }
        [Validated] public ushort configTcpControlPort { get => configTcpControlPort_.sourceVal; set => configTcpControlPort_.setSource(value, nameof(configTcpControlPort)); }

        /// <summary>
        /// The USB device to connect to, as "PON-sequential number"; empty takes the first found.
        /// </summary>
        protected SettingStringString configSerialNr_ = new SettingStringString(null);
        [Persistent] public string ConfigSerialNr { get => configSerialNr_.targetVal; set => configSerialNr_.setTarget(value, nameof(ConfigSerialNr)); }
        [Validated] public string configSerialNr { get => configSerialNr_.sourceVal; set => configSerialNr_.setSource(value, nameof(configSerialNr)); }

        protected SettingStringString configSerialPort_ = new SettingStringString(null);
        [Persistent] public string ConfigSerialPort { get => configSerialPort_.targetVal; set => configSerialPort_.setTarget(value, nameof(ConfigSerialPort)); }
        [Validated] public string configSerialPort { get => configSerialPort_.sourceVal; set => configSerialPort_.setSource(value, nameof(configSerialPort)); }

        protected SettingEnumString<FrameMode> configFrameMode_ = new SettingEnumString<FrameMode>(FrameMode.DistAmp, FrameMode.DistAmp, v => v.ToString());
        [Persistent] public string ConfigFrameMode { get => configFrameMode_.targetVal; set => configFrameMode_.setTarget(value, nameof(ConfigFrameMode)); }
        [Validated] public FrameMode configFrameMode { get => configFrameMode_.sourceVal; set => configFrameMode_.setSource(value, nameof(configFrameMode)); }

        protected SettingEnumString<QueueMode> configQueueMode_ = new SettingEnumString<QueueMode>(QueueMode.DropOldest, QueueMode.DropOldest, v => v.ToString());
        [Persistent] public string ConfigQueueMode { get => configQueueMode_.targetVal; set => configQueueMode_.setTarget(value, nameof(ConfigQueueMode)); }
        [Validated] public QueueMode configQueueMode { get => configQueueMode_.sourceVal; set => configQueueMode_.setSource(value, nameof(configQueueMode)); }

        /// <summary>
        /// How much the API reports through infoEvent: 1 errors only ... 6 every detail.
        /// </summary>
        protected SettingPlain<byte> configVerbosity_ = new SettingPlain<byte>(4);
        [Persistent] public byte ConfigVerbosity { get => configVerbosity_.targetVal; set => configVerbosity_.setTarget(value, nameof(ConfigVerbosity)); }
        [Validated] public byte configVerbosity { get => configVerbosity_.sourceVal; set => configVerbosity_.setSource(value, nameof(configVerbosity)); }

        #endregion

        #region Stream player

        protected SettingPlain<float> lorvedorStreamAutoPlaybackSpeedBeforePause_ = new SettingPlain<float>(1);
        [Persistent] public float LorvedorStreamAutoPlaybackSpeedBeforePause { get => lorvedorStreamAutoPlaybackSpeedBeforePause_.targetVal; set => lorvedorStreamAutoPlaybackSpeedBeforePause_.setTarget(value, nameof(LorvedorStreamAutoPlaybackSpeedBeforePause)); }
        [Validated] public float lorvedorStreamAutoPlaybackSpeedBeforePause { get => lorvedorStreamAutoPlaybackSpeedBeforePause_.sourceVal; set => lorvedorStreamAutoPlaybackSpeedBeforePause_.setSource(value, nameof(lorvedorStreamAutoPlaybackSpeedBeforePause)); }

        protected float lorvedorStreamAutoPlaybackSpeed_ = 0;
        [NotPersistent] public float LorvedorStreamAutoPlaybackSpeed { get => lorvedorStreamAutoPlaybackSpeed_; set => setNotPersistent(ref lorvedorStreamAutoPlaybackSpeed_, value); }

        protected int lorvedorStreamPos_ = 0;
        [NotPersistent] public int LorvedorStreamPos { get => lorvedorStreamPos_; set => setNotPersistent(ref lorvedorStreamPos_, value); }

        protected int lorvedorStreamTotalFrameCount_ = 0;
        [NotPersistent] public int LorvedorStreamTotalFrameCount { get => lorvedorStreamTotalFrameCount_; set => setNotPersistent(ref lorvedorStreamTotalFrameCount_, value); }

        #endregion

        #region Connected device

        /// <summary>
        /// -1 while no device is connected.
        /// </summary>
        protected int deviceType_ = -1;
        [NotPersistent] public int DeviceType { get => deviceType_; set => setNotPersistent(ref deviceType_, value); }

        protected string pon_ = "";
        [NotPersistent] public string Pon { get => pon_; set => setNotPersistent(ref pon_, value); }

        protected int sequentialNr_ = 0;
        [NotPersistent] public int SequentialNr { get => sequentialNr_; set => setNotPersistent(ref sequentialNr_, value); }

        #endregion
    }
}
