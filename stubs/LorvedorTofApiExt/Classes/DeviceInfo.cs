// Stands in for the camera library LorvedorTofApiExt and its device: what a device tells about
// itself, in discovery and in its registers.
using System.Net;
using LorvedorTofApiExt.C;

namespace LorvedorTofApiExt.Classes
{
    public class DeviceInfo
    {
        public InterfaceType interfaceType;
        public int deviceType;
        public string pon;
        public int sequentialNr;
        public string firmwareVersion;
        public IPAddress ipAddr;
        public IPAddress udpDataIpAddr;
        public ushort udpDataPort;
        public ushort udpControlPort;
        public ushort tcpControlPort;
    }
}
