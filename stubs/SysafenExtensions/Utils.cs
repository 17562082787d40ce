// Replaces the outside utility library SysafenExtensions: the members of Utils that CyveTro and
// Lorvedor.Settings call.
using System;
using System.IO;
using System.Reflection;

namespace SysafenExtensions
{
    public static class Utils
    {
        /// <summary>
        /// The line break; it equals Environment.NewLine, which the settings library splits on.
        /// </summary>
        public static readonly string nl = Environment.NewLine;
        public static readonly string nlnl = nl + nl;

        /// <summary>
        /// The build time written by the linker into the PE header (TimeDateStamp, seconds since
        /// 1970 UTC), in local time.
        /// </summary>
        public static DateTime retrieveLinkerTimestamp(Assembly assembly)
        {
            const int peHeaderOffset = 60;
            const int linkerTimestampOffset = 8;
            byte[] buffer = new byte[2048];
            using (var stream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
            {
                stream.Read(buffer, 0, buffer.Length);
            }
            int peHeader = BitConverter.ToInt32(buffer, peHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(buffer, peHeader + linkerTimestampOffset);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970).ToLocalTime();
        }

        /// <summary>
        /// Name and version of the assembly that holds the type, e.g. "LorvedorSettings v1.0.0.0".
        /// </summary>
        public static string getNameAndVersion(Type type)
        {
            AssemblyName name = type.Assembly.GetName();
            return name.Name + " v" + name.Version;
        }
    }
}
