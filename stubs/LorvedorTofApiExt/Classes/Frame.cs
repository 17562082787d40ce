// Stands in for the camera library LorvedorTofApiExt and its device: one frame, its channels and
// the device state that came with it.
using System.Collections.Generic;
using System.Linq;
using LorvedorTofApiExt.Device;
using LorvedorTofApiExt.Enums;

namespace LorvedorTofApiExt.Classes
{
    public class Frame
    {
        public List<Channel> channels { get; }
        public int channelsCount => channels.Count;
        public uint frameCounter { get; }
        public double ledTemp { get; }
        public double mainTemp { get; }
        public double genericTemp { get; }
        public int firmwareVersionMajor { get; }
        public int firmwareVersionMinor { get; }
        public int firmwareVersionNonFunc { get; }

        public Frame(List<Channel> channels, uint frameCounter, double ledTemp, double mainTemp, double genericTemp,
                     int firmwareVersionMajor, int firmwareVersionMinor, int firmwareVersionNonFunc)
        {
            this.channels = channels;
            this.frameCounter = frameCounter;
            this.ledTemp = ledTemp;
            this.mainTemp = mainTemp;
            this.genericTemp = genericTemp;
            this.firmwareVersionMajor = firmwareVersionMajor;
            this.firmwareVersionMinor = firmwareVersionMinor;
            this.firmwareVersionNonFunc = firmwareVersionNonFunc;
        }

        /// <summary>
        /// A frame with only the channels of that kind.
        /// </summary>
        public Frame retainChannel(ChannelId id)
        {
            return new Frame(channels.Where(c => c.id == id).ToList(), frameCounter, ledTemp, mainTemp, genericTemp,
                             firmwareVersionMajor, firmwareVersionMinor, firmwareVersionNonFunc);
        }

        /// <summary>
        /// Writes a stream file holding this frame alone.
        /// </summary>
        public void saveToBltstream(string filename, int deviceType, string pon, int sequentialNr)
        {
            using (var writer = new StreamFileWriter(filename, deviceType, pon, sequentialNr, 0))
            {
                writer.write(this);
            }
        }
    }
}
