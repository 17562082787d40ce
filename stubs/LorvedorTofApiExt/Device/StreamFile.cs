// Stands in for the camera library LorvedorTofApiExt and its device: the .bltstream file that
// grabbing writes and playback reads (a header, then one record per frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LorvedorTofApiExt.Classes;
using LorvedorTofApiExt.Enums;

namespace LorvedorTofApiExt.Device
{
    internal class StreamFileWriter : IDisposable
    {
        public const string magic = "BLTSTRM1";
        private readonly BinaryWriter writer_;

        public StreamFileWriter(string filename, int deviceType, string pon, int sequentialNr, float frameRate)
        {
            writer_ = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write), Encoding.UTF8);
            writer_.Write(Encoding.ASCII.GetBytes(magic));
            writer_.Write(deviceType);
            writer_.Write(pon ?? "");
            writer_.Write(sequentialNr);
            writer_.Write(frameRate);
        }

        public void write(Frame frame)
        {
            lock (writer_)
            {
                writer_.Write(frame.frameCounter);
                writer_.Write(frame.ledTemp);
                writer_.Write(frame.mainTemp);
                writer_.Write(frame.genericTemp);
                writer_.Write(frame.firmwareVersionMajor);
                writer_.Write(frame.firmwareVersionMinor);
                writer_.Write(frame.firmwareVersionNonFunc);
                writer_.Write(frame.channelsCount);
                foreach (Channel c in frame.channels)
                {
                    writer_.Write((int)c.id);
                    writer_.Write(c.sequenceCounter);
                    writer_.Write(c.xRes);
                    writer_.Write(c.yRes);
                    writer_.Write((int)c.unit);
                    foreach (double v in c.getData<double>())
                        writer_.Write((float)v);
                    writer_.Write(c.metadata.Count);
                    foreach (MetadataItem item in c.metadata)
                    {
                        writer_.Write(item.id);
                        writer_.Write(item.data.Count);
                        writer_.Write(item.data.ToArray());
                    }
                }
                writer_.Flush();
            }
        }

        public void Dispose()
        {
            lock (writer_)
            {
                writer_.Dispose();
            }
        }
    }

    internal class StreamFileReader : IDisposable
    {
        private readonly BinaryReader reader_;
        private readonly List<long> frameOffsets_ = new List<long>();

        public int deviceType { get; }
        public string pon { get; }
        public int sequentialNr { get; }
        public float frameRate { get; }
        public int frameCount => frameOffsets_.Count;

        public StreamFileReader(string filename)
        {
            reader_ = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8);
            try
            {
                if (Encoding.ASCII.GetString(reader_.ReadBytes(StreamFileWriter.magic.Length)) != StreamFileWriter.magic)
                    throw new InvalidDataException("Not a stream file: " + filename);
                deviceType = reader_.ReadInt32();
                pon = reader_.ReadString();
                sequentialNr = reader_.ReadInt32();
                frameRate = reader_.ReadSingle();
                // Index every complete frame; a record cut off at the end (a recording still being
                // written) is left out.
                while (reader_.BaseStream.Position < reader_.BaseStream.Length)
                {
                    long offset = reader_.BaseStream.Position;
                    readFrame();
                    frameOffsets_.Add(offset);
                }
            }
            catch (EndOfStreamException)
            {
            }
            catch
            {
                reader_.Dispose();
                throw;
            }
        }

        public Frame read(int index)
        {
            lock (reader_)
            {
                reader_.BaseStream.Position = frameOffsets_[index];
                return readFrame();
            }
        }

        private Frame readFrame()
        {
            uint frameCounter = reader_.ReadUInt32();
            double ledTemp = reader_.ReadDouble(), mainTemp = reader_.ReadDouble(), genericTemp = reader_.ReadDouble();
            int major = reader_.ReadInt32(), minor = reader_.ReadInt32(), nonFunc = reader_.ReadInt32();
            int channelCount = reader_.ReadInt32();
            var channels = new List<Channel>();
            for (int i = 0; i < channelCount; i++)
            {
                var id = (ChannelId)reader_.ReadInt32();
                int sequenceCounter = reader_.ReadInt32(), xRes = reader_.ReadInt32(), yRes = reader_.ReadInt32();
                var unit = (Unit)reader_.ReadInt32();
                var data = new double[xRes * yRes];
                for (int j = 0; j < data.Length; j++)
                    data[j] = reader_.ReadSingle();
                int metadataCount = reader_.ReadInt32();
                var metadata = new List<MetadataItem>();
                for (int j = 0; j < metadataCount; j++)
                {
                    uint id2 = reader_.ReadUInt32();
                    int length = reader_.ReadInt32();
                    metadata.Add(new MetadataItem() { id = id2, data = new List<byte>(reader_.ReadBytes(length)) });
                }
                channels.Add(new Channel(id, xRes, yRes, unit, data, sequenceCounter, metadata));
            }
            return new Frame(channels, frameCounter, ledTemp, mainTemp, genericTemp, major, minor, nonFunc);
        }

        public void Dispose()
        {
            reader_.Dispose();
        }
    }
}
