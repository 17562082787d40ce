// Stands in for the camera library LorvedorTofApiExt and its device: one channel of a frame,
// its pixels (NaN marks an invalid pixel) and the statistics over channels.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using LorvedorTofApiExt.Enums;
using LorvedorTofApiExt.StaticClasses;

namespace LorvedorTofApiExt.Classes
{
    /// <summary>
    /// A metadata block the device sends with a channel.
    /// </summary>
    public class MetadataItem
    {
        public uint id;
        public List<byte> data;
    }

    public class Channel
    {
        private readonly double[] data_;

        public ChannelId id { get; }
        public int sequenceCounter { get; }
        public int xRes { get; }
        public int yRes { get; }
        public Unit unit { get; }
        public List<MetadataItem> metadata { get; }

        public Channel(ChannelId id, int xRes, int yRes, Unit unit, double[] data, int sequenceCounter, List<MetadataItem> metadata)
        {
            this.id = id;
            this.xRes = xRes;
            this.yRes = yRes;
            this.unit = unit;
            this.sequenceCounter = sequenceCounter;
            this.metadata = metadata ?? new List<MetadataItem>();
            data_ = data;
        }

        /// <summary>
        /// The pixels row by row (index x + y * xRes), converted to T.
        /// </summary>
        public T[] getData<T>()
        {
            return data_.Select(v => (T)Convert.ChangeType(v, typeof(T))).ToArray();
        }

        public double getValue(int x, int y)
        {
            return data_[x + y * xRes];
        }

        /// <summary>
        /// A copy in which every pixel below the threshold is invalid.
        /// </summary>
        public Channel applyThresholdLow(double threshold)
        {
            double[] data = data_.Select(v => v < threshold ? double.NaN : v).ToArray();
            return new Channel(id, xRes, yRes, unit, data, sequenceCounter, metadata);
        }

        /// <summary>
        /// The range of the valid pixels (0..0 when none is valid).
        /// </summary>
        public MinMaxRange initMinMaxRange()
        {
            double[] valid = data_.Where(v => !double.IsNaN(v)).ToArray();
            return valid.Length == 0 ? new MinMaxRange(0, 0) : new MinMaxRange(valid.Min(), valid.Max());
        }

        /// <summary>
        /// The pixels coloured over the range, 4 bytes (blue, green, red, alpha) per pixel; invalid
        /// pixels are black.
        /// </summary>
        public byte[] toBgra32(ColorPalette palette, MinMaxRange range)
        {
            double min = range.min<double>(), max = range.max<double>();
            var bgra = new byte[data_.Length * 4];
            for (int i = 0; i < data_.Length; i++)
            {
                uint argb = double.IsNaN(data_[i]) ? 0xFF000000 : Pix.paletteColor(palette, max > min ? (data_[i] - min) / (max - min) : 0.5);
                bgra[4 * i] = (byte)argb;
                bgra[4 * i + 1] = (byte)(argb >> 8);
                bgra[4 * i + 2] = (byte)(argb >> 16);
                bgra[4 * i + 3] = (byte)(argb >> 24);
            }
            return bgra;
        }

        /// <summary>
        /// A picture of the channel coloured over the range; invalid pixels are black (the only
        /// caller passes no invalidColor).
        /// </summary>
        public Bitmap generateBmp(ColorPalette palette, MinMaxRange range, Color? invalidColor = null)
        {
            byte[] bgra = toBgra32(palette, range);
            var bmp = new Bitmap(xRes, yRes, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Imaging.BitmapData locked = bmp.LockBits(new Rectangle(0, 0, xRes, yRes), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < yRes; y++)
                Marshal.Copy(bgra, y * xRes * 4, locked.Scan0 + y * locked.Stride, xRes * 4);
            bmp.UnlockBits(locked);
            return bmp;
        }

        /// <summary>
        /// Each channel cut to the rectangle (inclusive pixel bounds).
        /// </summary>
        public static List<Channel> cutToRoi(List<Channel> channels, int minX, int minY, int maxX, int maxY)
        {
            var result = new List<Channel>();
            foreach (Channel c in channels)
            {
                int w = maxX - minX + 1, h = maxY - minY + 1;
                var data = new double[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        data[x + y * w] = c.data_[(minX + x) + (minY + y) * c.xRes];
                result.Add(new Channel(c.id, w, h, c.unit, data, c.sequenceCounter, c.metadata));
            }
            return result;
        }

        /// <summary>
        /// Mean and standard deviation of the valid pixels of all channels, and their number.
        /// </summary>
        public static void getAvgStd(List<Channel> channels, out double avg, out double std, out int validSamples)
        {
            double sum = 0, sumSq = 0;
            validSamples = 0;
            foreach (Channel c in channels)
            {
                foreach (double v in c.data_)
                {
                    if (double.IsNaN(v))
                        continue;
                    sum += v;
                    sumSq += v * v;
                    validSamples++;
                }
            }
            avg = validSamples > 0 ? sum / validSamples : double.NaN;
            std = validSamples > 0 ? Math.Sqrt(Math.Max(0, sumSq / validSamples - avg * avg)) : double.NaN;
        }

        public static void getMinMax(List<Channel> channels, out double? min, out double? max)
        {
            min = null;
            max = null;
            foreach (double v in channels.SelectMany(c => c.data_).Where(v => !double.IsNaN(v)))
            {
                min = Math.Min(min ?? v, v);
                max = Math.Max(max ?? v, v);
            }
        }
    }
}
