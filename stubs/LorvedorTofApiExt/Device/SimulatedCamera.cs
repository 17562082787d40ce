// Stands in for the camera library LorvedorTofApiExt and its device: a simulated camera that
// makes frames of a fixed scene from its registers (frame tables, integration time, frame rate,
// modulation frequency, offset, illumination) and answers the commands the tools send.
using System;
using System.Collections.Generic;
using System.Linq;
using LorvedorTofApiExt.C;
using LorvedorTofApiExt.Classes;
using LorvedorTofApiExt.Enums;

namespace LorvedorTofApiExt.Device
{
    internal class SimulatedCamera : DeviceBase
    {
        private const ulong passwordMixh = 60231;
        private const ulong passwordCmdExec = 0x1E5E;
        private const ulong cmdResetTofCc = 0xE5E1;
        private readonly bool p100_;
        private readonly DateTime started_ = DateTime.Now;
        private readonly Random random_ = new Random(1);
        private FrameMode frameMode_;
        private uint frameCounter_;
        private DateTime nextFrame_ = DateTime.Now;
        private DateTime resetDone_ = DateTime.MinValue;
        private DateTime calibDone_ = DateTime.MinValue;
        private bool triggered_;
        private ulong password_;

        public SimulatedCamera(DeviceInfo device, FrameMode frameMode)
        {
            p100_ = LorvedorTofApi.isP100Device((ushort)device.deviceType);
            frameMode_ = frameMode;
            string[] pon = device.pon.Split('-');
            set("DeviceType", (ulong)device.deviceType);
            set("PonFamily", ulong.Parse(pon[0]));
            set("PonNumber", ulong.Parse(pon[1]));
            set("PonRevision", ulong.Parse(pon[2]));
            set("SequentialNr", (ulong)device.sequentialNr);
            if (device.ipAddr != null)
            {
                set("EthIpAddr", BitConverter.ToUInt32(device.ipAddr.GetAddressBytes().Reverse().ToArray(), 0));
                set("EthTcpControlPort", device.tcpControlPort);
                set("EthUdpControlPort", device.udpControlPort);
            }
            set("FactoryMacAddr_5_4", 0x001A);
            set("FactoryMacAddr_3_2", (ulong)(0x2B00 | ((device.sequentialNr >> 16) & 0xFF)));
            set("FactoryMacAddr_1_0", (ulong)(device.sequentialNr & 0xFFFF));
        }

        public FrameMode frameMode
        {
            get { lock (lock_) { return frameMode_; } }
            set { lock (lock_) { frameMode_ = value; } }
        }

        public override void trigger()
        {
            lock (lock_)
            {
                triggered_ = true;
            }
            wake();
        }

        protected override void onRead(int address)
        {
            update();
        }

        protected override ulong onWrite(RegisterDef def, ulong value)
        {
            // A password unlocks only the write right after it.
            ulong password = password_;
            password_ = 0;
            switch (def.name)
            {
                case "CmdEnablePassword":
                    password_ = value;
                    break;
                case "Mode0":
                    if ((value & 0x02) != 0)
                        triggered_ = true;
                    if ((value & 0x40) != 0)
                    {
                        set("Status", 0);
                        set("Status2", 0);
                        report(Status.Info, "Status cleared", 4);
                    }
                    return value & ~0x42UL;
                case "SoftwareTrigger":
                    if (value != 0)
                        triggered_ = true;
                    return 0;
                case "TriggerMode":
                    if (value != 0 && value != 2)
                        throw new ArgumentOutOfRangeException(def.name, value, "TriggerMode must be 0 (video mode) or 2 (triggered)");
                    break;
                case "TimClock":
                    if (value < 40 || value > 80)
                        throw new ArgumentOutOfRangeException(def.name, value, "TimClock must lie within 40 and 80 MHz");
                    set("TimClockCurrent", value);
                    break;
                case "MixhVoltage":
                    if (password != passwordMixh)
                        throw new UnauthorizedAccessException("MixhVoltage is locked: write CmdEnablePassword first");
                    if (value < 100 || value > 220)
                        throw new ArgumentOutOfRangeException(def.name, value / 100.0, "MixhVoltage must lie within 1.0 and 2.2 V");
                    break;
                case "CmdExec":
                    if (value == cmdResetTofCc && password == passwordCmdExec)
                    {
                        set("CmdExecResult", 0);
                        resetDone_ = DateTime.Now.AddSeconds(1.5);
                        report(Status.Info, "TofCC reset", 3);
                    }
                    else
                    {
                        set("CmdExecResult", 2);
                    }
                    break;
                case "CalibCommand":
                    bool known = value == (ulong)CalibOpcode.CalibWVE30;
                    set("CalibStatus", (get("CalibStatus") & ~0xFUL) | (ulong)(known ? CalibStatus.Running : CalibStatus.InvalidOpcode));
                    calibDone_ = DateTime.Now.AddSeconds(3);
                    break;
                case "IllPower":
                    if (value > 1000)
                        throw new ArgumentOutOfRangeException(def.name, value / 10.0, "IllPower must lie within 0 and 100 %");
                    break;
                case "IntegrationTime":
                    if (value < 1 || value > 4000)
                        throw new ArgumentOutOfRangeException(def.name, value, "Integration time must lie within 1 and 4000 µs");
                    break;
                case "FrameRate":
                    if (value < 100 || value > 16000)
                        throw new ArgumentOutOfRangeException(def.name, value / 100.0, "Frame rate must lie within 1 and 160 fps");
                    break;
                case "ModulationFrequency":
                    if (value < 500 || value > 8000)
                        throw new ArgumentOutOfRangeException(def.name, value * 10000.0, "Modulation frequency must lie within 5 and 80 MHz");
                    break;
            }
            return value;
        }

        protected override TimeSpan step()
        {
            Frame frame = null;
            TimeSpan wait;
            lock (lock_)
            {
                update();
                DateTime now = DateTime.Now;
                bool resetting = now < resetDone_;
                string table = activeTable();
                bool streaming = !resetting && (p100_ ? get("TriggerMode") == 0 : (get("Mode0") & 1) != 0 && (get(table + "mode") & 3) == 0);
                TimeSpan period = TimeSpan.FromSeconds(1 / field("FrameRate", "FrameRate"));
                if (triggered_)
                {
                    triggered_ = false;
                    if (!streaming && !resetting)
                        frame = makeFrame(table);
                }
                else if (streaming && now >= nextFrame_)
                {
                    frame = makeFrame(table);
                    nextFrame_ = nextFrame_ + period < now ? now + period : nextFrame_ + period;
                }
                wait = streaming ? nextFrame_ - now : TimeSpan.FromMilliseconds(200);
            }
            if (frame != null)
                produce(frame);
            return wait;
        }

        private string activeTable() => (get("ADC_DELAY_FT") & 1) != 0 ? "t2_" : "t1_";

        /// <summary>
        /// Time-driven state: temperatures follow the illumination power, a TofCC reset and a
        /// calibration finish after a while.
        /// </summary>
        private void update()
        {
            double t = (DateTime.Now - started_).TotalSeconds;
            double illPower = field("IllPower", "IllPower");
            set("LedBoardTemp", (ushort)(short)Math.Round((30 + 0.4 * illPower + 1.5 * Math.Sin(t / 20)) * 100));
            set("MainBoardTemp", (ushort)(short)Math.Round((38 + 0.05 * illPower + 0.5 * Math.Sin(t / 30)) * 100));
            set("BaseBoardTemp", (ushort)(short)Math.Round((41 + 0.1 * illPower) * 100));
            set("ProcessorStatus", (ulong)(52 + (int)(illPower / 10)) | (23UL << 8));
            if (get("CmdExecResult") == 0 && DateTime.Now >= resetDone_)
                set("CmdExecResult", 1);
            if ((get("CalibStatus") & 0xF) == (ulong)CalibStatus.Running && DateTime.Now >= calibDone_)
                set("CalibStatus", (get("CalibStatus") & ~0xFUL) | (ulong)CalibStatus.Finished);
        }

        private double temperature(string name) => field(name, name);

        private static int greyIndex(int code)
        {
            int index = code;
            for (int shift = 1; shift < 8; shift <<= 1)
                index ^= index >> shift;
            return index;
        }

        /// <summary>
        /// One frame of the scene: a wall from 2.5 to 3.5 m with a ball at 1.2 m in front, seen
        /// through the active frame table (ROI, binning, flip and mirror). Amplitude grows with
        /// integration time and illumination and falls with the square of the distance; pixels
        /// that are too dark or saturated are invalid. Every 8th column picks up ADC ghosting the
        /// further PROG_DELAY lies from the sample point the sensor needs.
        /// </summary>
        private Frame makeFrame(string table)
        {
            ulong settings = get(table + "settings"), roiStart = get(table + "roi_start"), roiSize = get(table + "roi_size");
            int binning = (int)((settings >> 3) & 3);
            bool flip = (settings & 0x40) != 0, mirror = (settings & 0x80) != 0;
            int xRes = Math.Max(1, ((int)(roiSize & 0xFF) * 16) >> binning);
            int yRes = Math.Max(1, (int)((roiSize >> 8) & 0xFF) >> binning);
            int xStart = (int)(roiStart & 0xFF) * 16, yStart = (int)((roiStart >> 8) & 0xFF);
            double integrationTime = get("IntegrationTime");
            double range = 299792458.0 / (2 * field("ModulationFrequency", "ModulationFrequency"));
            double offset = field("GlobalOffset", "GlobalOffset");
            double illPower = field("IllPower", "IllPower");
            double ghost = Math.Max(0, Math.Min(1, (Math.Abs(greyIndex((int)field("ADC_DELAY_FT", "PROG_DELAY")) - 13) - 2) / 6.0));
            uint counter = ++frameCounter_;

            int n = xRes * yRes;
            var distance = new double[n];
            var amplitude = new double[n];
            var phase = new double[n];
            int above = 0, below = 0;
            ulong upper = get(table + "upper_limit"), lower = get(table + "lower_limit");
            for (int y = 0; y < yRes; y++)
            {
                for (int x = 0; x < xRes; x++)
                {
                    double u = (xStart + ((mirror ? xRes - 1 - x : x) << binning)) / 320.0;
                    double v = (yStart + ((flip ? yRes - 1 - y : y) << binning)) / 240.0;
                    double du = u - 0.5, dv = v - 0.55;
                    double d = du * du + dv * dv < 0.03 ? 1.2 + 2 * (du * du + dv * dv) : 2.5 + u;
                    double noise = random_.NextDouble() + random_.NextDouble() + random_.NextDouble() - 1.5;
                    double a = 15.6 * integrationTime * illPower / 100 / (d * d) * (1 + 0.02 * noise);
                    uint hash = (uint)(x * 73856093 ^ y * 19349663 ^ (int)counter * 83492791) & 0xFFFF;
                    if (x > 0 && x % 8 == 0 && hash / 65536.0 < ghost)
                        a *= 1.6;
                    int raw = (int)Math.Max(0, Math.Min(4095, a));
                    above += raw > (int)upper ? 1 : 0;
                    below += raw < (int)lower ? 1 : 0;
                    bool valid = raw >= 5 && raw < 4095;
                    double wrapped = d % range;
                    int i = x + y * xRes;
                    amplitude[i] = raw;
                    distance[i] = valid ? wrapped + offset + 0.002 * noise : double.NaN;
                    phase[i] = valid ? 2 * Math.PI * wrapped / range : double.NaN;
                }
            }

            var metadata = new List<MetadataItem>();
            if ((settings & (1 << 10)) != 0)
                metadata.Add(metadata1(table, settings, roiStart, roiSize, counter));
            if ((settings & (1 << 11)) != 0)
                metadata.Add(metadata2(above, below, amplitude, xRes, yRes));

            var channels = new List<Channel>() { new Channel(ChannelId.Distance, xRes, yRes, Unit.Meter, distance, 0, metadata) };
            if (frameMode_ != FrameMode.Distance)
                channels.Add(new Channel(ChannelId.DistAmp, xRes, yRes, Unit.None, amplitude, 0, metadata));
            if (frameMode_ == FrameMode.DistAmpPhase)
                channels.Add(new Channel(ChannelId.Phase, xRes, yRes, Unit.Radian, phase, 0, metadata));
            return new Frame(channels, counter, temperature("LedBoardTemp"), temperature("MainBoardTemp"), temperature("BaseBoardTemp"),
                             (int)field("FirmwareVersion", "Major"), (int)field("FirmwareVersion", "Minor"), (int)field("FirmwareVersion", "NonFunc"));
        }

        /// <summary>
        /// Metadata 1: the frame table as the sensor applied it, 47 words of 12 bits (left aligned).
        /// </summary>
        private MetadataItem metadata1(string table, ulong settings, ulong roiStart, ulong roiSize, uint counter)
        {
            var b = new byte[47];
            int phaseCount = (int)(settings & 7) + 1;
            ulong adcDelayFt = get("ADC_DELAY_FT");
            ulong idle0 = get(table + "idletime0"), idle1 = get(table + "idletime1"), int0 = get(table + "p0_int0"), int1 = get(table + "p0_int1");
            b[2] = 0xA5;
            b[3] = (byte)(counter >> 8);
            b[4] = (byte)counter;
            b[5] = (byte)((phaseCount - 1) << 3);
            b[10] = (byte)(0x40UL | (adcDelayFt & 0x3F));
            b[11] = (byte)((((settings >> 9) & 1) << 6) | (((settings >> 8) & 1) << 5) | (((settings >> 11) & 1) << 3) | (((settings >> 10) & 1) << 2));
            b[12] = (byte)((((settings >> 6) & 3) << 6) | (settings & 7));
            b[13] = (byte)(idle0 >> 8);
            b[14] = (byte)idle0;
            b[15] = (byte)(idle1 >> 8);
            b[16] = (byte)idle1;
            b[19] = (byte)(counter >> 8);
            b[20] = (byte)counter;
            b[21] = (byte)(roiStart >> 8);
            b[22] = (byte)roiStart;
            b[23] = (byte)(roiSize >> 8);
            b[24] = (byte)roiSize;
            b[27] = (byte)(int0 >> 8);
            b[28] = (byte)int0;
            b[29] = (byte)(int1 >> 8);
            b[30] = (byte)int1;
            return new MetadataItem() { id = 0xA720B906, data = words(b.Select(x => (ushort)(x << 4))) };
        }

        /// <summary>
        /// Metadata 2: the number of amplitudes above the upper and below the lower statistics
        /// limit, then 64 raw delay-line samples (amplitudes along the middle row).
        /// </summary>
        private static MetadataItem metadata2(int above, int below, double[] amplitude, int xRes, int yRes)
        {
            var b = new byte[20];
            b[2] = (byte)((above >> 16) & 0x1F);
            b[3] = (byte)(above >> 8);
            b[4] = (byte)above;
            b[5] = (byte)((below >> 16) & 0x1F);
            b[6] = (byte)(below >> 8);
            b[7] = (byte)below;
            IEnumerable<ushort> delayLine = Enumerable.Range(0, 64).Select(i => (ushort)amplitude[i * xRes / 64 + yRes / 2 * xRes]);
            return new MetadataItem() { id = 0xA720B907, data = words(b.Select(x => (ushort)(x << 4)).Concat(delayLine)) };
        }

        private static List<byte> words(IEnumerable<ushort> values)
        {
            return values.SelectMany(w => new[] { (byte)w, (byte)(w >> 8) }).ToList();
        }
    }
}
