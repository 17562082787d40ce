// Replaces the outside utility library SysafenExtensions: the extension methods the project calls
// on command-line lists, IP addresses and normalised image points.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;

namespace SysafenExtensions
{
    public static class Extensions
    {
        /// <summary>
        /// The first element that matches the pattern, or null. With removeMatch the matched part
        /// is cut out, so "-settings=a.settings" with "^-settings=" gives "a.settings".
        /// </summary>
        public static string getFirstMatch(this List<string> list, string pattern, bool removeMatch = true)
        {
            foreach (string item in list)
            {
                Match match = Regex.Match(item, pattern);
                if (match.Success)
                    return removeMatch ? item.Remove(match.Index, match.Length) : item;
            }
            return null;
        }

        /// <summary>
        /// The broadcast address of the subnet: the address with every bit outside the mask set.
        /// </summary>
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ip = address.GetAddressBytes();
            byte[] mask = subnetMask.GetAddressBytes();
            if (ip.Length != mask.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            var broadcast = new byte[ip.Length];
            for (int i = 0; i < ip.Length; i++)
                broadcast[i] = (byte)(ip[i] | (mask[i] ^ 255));
            return new IPAddress(broadcast);
        }

        /// <summary>
        /// True for IPv4 multicast addresses, 224.0.0.0 to 239.255.255.255.
        /// </summary>
        public static bool IsIPv4Multicast(this IPAddress address)
        {
            if (address == null || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return false;
            return (address.GetAddressBytes()[0] & 0xF0) == 224;
        }

        /// <summary>
        /// A normalised image point lies in [0,1) in both coordinates.
        /// </summary>
        public static bool isValid(this Point p)
        {
            return p.X >= 0 && p.X < 1 && p.Y >= 0 && p.Y < 1;
        }

        /// <summary>
        /// Clamps a normalised point into [0,1), so a drag can reach the image edge and stay valid.
        /// </summary>
        public static Point trim(this Point p)
        {
            double belowOne = BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(1.0) - 1);
            return new Point(Math.Min(belowOne, Math.Max(0, p.X)), Math.Min(belowOne, Math.Max(0, p.Y)));
        }
    }
}
