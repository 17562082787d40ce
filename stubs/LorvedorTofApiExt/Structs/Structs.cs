// Stands in for the camera library LorvedorTofApiExt and its device: call configurations.
using System.Net;
using LorvedorTofApiExt.C;

namespace LorvedorTofApiExt.Structs
{
    public struct GrabbingConfig
    {
        public string filename;
    }

    /// <summary>
    /// One discovery: a USB scan, or an Ethernet broadcast (to broadcastIpAddr, or to the default
    /// interface when it is null) with answers expected on callbackPort (0 = default).
    /// </summary>
    public struct DiscoveryConfig
    {
        public InterfaceType deviceType;
        public IPAddress broadcastIpAddr;
        public ushort callbackPort;
    }
}
