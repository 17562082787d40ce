// Stands in for the camera library LorvedorTofApiExt and its device: the status codes and modes.
namespace LorvedorTofApiExt.C
{
    /// <summary>
    /// Result of an API call. The callers spell success four ways; all are one value.
    /// </summary>
    public enum Status
    {
        OK = 0,
        Ok = OK,
        success = OK,
        tofErrorNone = OK,
        NotConnected = -1,
        Timeout = -2,
        InvalidParameter = -3,
        IllegalOperation = -4,
        IoError = -5,
        Info = 1,
        Warning = 2,
    }

    /// <summary>
    /// How the API reaches the device. Discovery reports 1 for Ethernet and 2 for USB.
    /// </summary>
    public enum InterfaceType
    {
        ethernet = 1,
        UdpDevice = ethernet,
        usb = 2,
        Bltstream = 3,
        uart = 4,
    }

    /// <summary>
    /// The channels the device puts into each frame.
    /// </summary>
    public enum FrameMode
    {
        Distance = 0,
        DistAmp = 1,
        DistAmpPhase = 2,
    }

    /// <summary>
    /// What the API drops when frames arrive faster than they are handed on.
    /// </summary>
    public enum QueueMode
    {
        DropOldest = 0,
        DropNewest = 1,
    }

    /// <summary>
    /// Device types of the EVK capture boards, as the device reports them in DeviceType.
    /// </summary>
    public enum CaptureBoardDeviceType
    {
        Evk7512x = 0x31EE,
        Evk7502x = 0x31FF,
        Evk7512xTofCcBa = 0x32EE,
    }

    /// <summary>
    /// The Status field of register CalibStatus. Every error code lies above Finished.
    /// </summary>
    public enum CalibStatus
    {
        Unknown = 0,
        Idle = 1,
        Running = 2,
        Finished = 3,
        Failed = 4,
        InvalidOpcode = 5,
    }

    /// <summary>
    /// Commands written to register CalibCommand.
    /// </summary>
    public enum CalibOpcode
    {
        CalibWVE30 = 0x30,
    }
}
