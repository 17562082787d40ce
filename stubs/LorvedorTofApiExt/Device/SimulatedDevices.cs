// Stands in for the camera library LorvedorTofApiExt and its device: the simulated devices that
// discovery finds and connect reaches. They all sit on this machine (loopback).
using System.Collections.Generic;
using System.Net;
using LorvedorTofApiExt.C;
using LorvedorTofApiExt.Classes;

namespace LorvedorTofApiExt.Device
{
    internal static class SimulatedDevices
    {
        public const int p100DeviceType = 0x5A01;

        public static readonly List<DeviceInfo> all = new List<DeviceInfo>()
        {
            new DeviceInfo() { interfaceType = InterfaceType.ethernet, deviceType = (int)CaptureBoardDeviceType.Evk7512x, pon = "750-1210-1", sequentialNr = 31042,
                               ipAddr = IPAddress.Loopback, tcpControlPort = 10001, udpControlPort = 10003, udpDataIpAddr = IPAddress.Loopback, udpDataPort = 10002 },
            new DeviceInfo() { interfaceType = InterfaceType.ethernet, deviceType = (int)CaptureBoardDeviceType.Evk7502x, pon = "750-2710-1", sequentialNr = 60017,
                               ipAddr = IPAddress.Loopback, tcpControlPort = 10011, udpControlPort = 10013, udpDataIpAddr = IPAddress.Loopback, udpDataPort = 10012 },
            new DeviceInfo() { interfaceType = InterfaceType.usb, deviceType = p100DeviceType, pon = "150-3001-2", sequentialNr = 42 },
        };
    }
}
