// Stands in for the camera library LorvedorTofApiExt and its device: the register map of the
// simulated device, with addresses, widths, named fields and their scaling.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LorvedorTofApiExt.Device
{
    internal class FieldDef
    {
        public string name;
        public int shift;
        public int width;
        public double scale = 1;
        public bool signed;

        public ulong mask => (width >= 64 ? ulong.MaxValue : ((1UL << width) - 1)) << shift;

        public double get(ulong raw)
        {
            long value = (long)((raw & mask) >> shift);
            if (signed && width < 64 && (value & (1L << (width - 1))) != 0)
                value -= 1L << width;
            return value * scale;
        }

        /// <summary>
        /// The raw word with this field replaced by the scaled value; a value that does not fit
        /// the field is refused.
        /// </summary>
        public ulong set(ulong raw, double value, string registerName)
        {
            double scaled = Math.Round(value / scale);
            double min = signed ? -Math.Pow(2, width - 1) : 0;
            double max = signed ? Math.Pow(2, width - 1) - 1 : Math.Pow(2, width) - 1;
            if (double.IsNaN(scaled) || scaled < min || scaled > max)
                throw new ArgumentOutOfRangeException(name, value, "Value " + value + " does not fit field " + name + " of register " + registerName);
            ulong bits = (ulong)(long)scaled & ((width >= 64 ? ulong.MaxValue : ((1UL << width) - 1)));
            return (raw & ~mask) | (bits << shift);
        }
    }

    internal class RegisterDef
    {
        public string name;
        public int address;
        public int width = 16;
        public bool readOnly;
        public ulong defaultValue;
        public List<FieldDef> fields = new List<FieldDef>();

        public ulong widthMask => width >= 64 ? ulong.MaxValue : (1UL << width) - 1;
    }

    internal static class RegisterMap
    {
        public const int table1 = 0x1000;
        public const int table2 = 0x1100;
        public const int maxPhases = 8;
        private static readonly string[] tableRegisters = { "settings", "mode", "roi_start", "roi_size", "idletime0", "idletime1", "upper_limit", "lower_limit", "bx_latch" };
        private static readonly string[] phaseRegisters = { "settings", "int0", "int1", "idle", "setup" };

        private static readonly List<RegisterDef> registers_ = new List<RegisterDef>();
        private static readonly Dictionary<string, RegisterDef> byName_ = new Dictionary<string, RegisterDef>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<int, RegisterDef> byAddress_ = new Dictionary<int, RegisterDef>();

        public static IEnumerable<RegisterDef> all => registers_;

        static RegisterMap()
        {
            reg("Mode0", 0x0001, 16, 0x0001, false, f("VideoMode", 0, 1), f("SoftwareTrigger", 1, 1), f("ClearStatus", 6, 1));
            reg("Status", 0x0003, 16, 0, true, f("LedTempHigh", 3, 1), f("MainTempHigh", 4, 1), f("IlluminationError", 11, 1), f("BaseTempHigh", 14, 1), f("TofCcError", 15, 1));
            reg("IntegrationTime", 0x0004, 16, 500);
            reg("ModulationFrequency", 0x0005, 16, 2000, false, f("ModulationFrequency", 0, 16, 10000));
            reg("FrameRate", 0x0006, 16, 3000, false, f("FrameRate", 0, 16, 0.01));
            reg("GlobalOffset", 0x0007, 16, 0, false, f("GlobalOffset", 0, 16, 0.001, true));
            reg("IllPower", 0x0008, 16, 800, false, f("IllPower", 0, 16, 0.1));
            reg("InfoEventVerbosity", 0x0009, 8, 5);
            reg("TriggerMode", 0x000A, 16, 0);
            reg("SoftwareTrigger", 0x000B, 16, 0);
            reg("ImgProcConfig", 0x000C, 16, 0x00C0, false, f("EnWiggling", 6, 1), f("EnFppn", 7, 1));
            reg("ImageDataFormat", 0x000D, 16, 1 << 3, false, f("Format", 0, 3), f("AggregatedBinning", 3, 8));
            reg("DeviceType", 0x0010, 16, 0, true);
            reg("PonFamily", 0x0011, 16, 0, true);
            reg("PonNumber", 0x0012, 16, 0, true);
            reg("PonRevision", 0x0013, 16, 0, true);
            reg("SequentialNr", 0x0014, 32, 0, true);
            reg("FirmwareVersion", 0x0016, 16, (1 << 11) | (4 << 6) | 2, true, f("Major", 11, 5), f("Minor", 6, 5), f("NonFunc", 0, 6));
            reg("EthIpAddr", 0x0018, 32, 0, true);
            reg("EthUdpStreamIpAddr", 0x001A, 32, 0);
            reg("EthUdpStreamPort", 0x001C, 16, 0);
            reg("EthTcpControlPort", 0x001D, 16, 0, true);
            reg("EthUdpControlPort", 0x001E, 16, 0, true);
            reg("MainBoardTemp", 0x0020, 16, 0, true, f("MainBoardTemp", 0, 16, 0.01, true));
            reg("LedBoardTemp", 0x0021, 16, 0, true, f("LedBoardTemp", 0, 16, 0.01, true));
            reg("BaseBoardTemp", 0x0022, 16, 0, true, f("BaseBoardTemp", 0, 16, 0.01, true));
            reg("ProcessorStatus", 0x0023, 16, 0, true, f("Temperature [°C]", 0, 8), f("Load [%]", 8, 8));
            reg("PoeStatus", 0x0024, 16, 0x0007, true, f("PoeActive", 0, 1), f("PoeClass", 1, 3));
            reg("Lim1Status", 0x0025, 16, 0, true, f("CurrentLimit", 0, 1), f("VoltageLimit", 1, 1));
            reg("Lim2Status", 0x0026, 16, 0, true, f("CurrentLimit", 0, 1), f("VoltageLimit", 1, 1));
            reg("CalibStatus", 0x0028, 16, 1, true, f("Status", 0, 4), f("FppnError", 12, 1), f("LensError", 14, 1));
            reg("CalibStatus2", 0x0029, 16, 0, true, f("WigglingError", 0, 1));
            reg("CalibCommand", 0x002A, 16, 0);
            reg("TimClock", 0x0030, 16, 40);
            reg("TimClockCurrent", 0x0031, 16, 40, true);
            reg("MixhVoltage", 0x0032, 16, 150, false, f("MixhVoltage", 0, 16, 0.01));
            reg("CmdEnablePassword", 0x0033, 16, 0);
            reg("CmdExec", 0x0034, 16, 0);
            reg("CmdExecResult", 0x0035, 16, 1, true);
            reg("BX_LATCH", 0x0036, 16, 0, false, f("GainMode", 2, 2));
            reg("ADC_DELAY_FT", 0x0037, 16, 13 << 1, false, f("FRAME_TABLE", 0, 1), f("PROG_DELAY", 1, 5));
            reg("DELAY_CONFIG", 0x0038, 16, 0, false, f("ADC_LATENCY", 0, 2));
            reg("DeviceRevisionMajor", 0x0040, 16, 3, true);
            reg("DeviceRevisionMinorNonFunc", 0x0041, 16, (1 << 8) | 0, true, f("DeviceRevisionMinor", 8, 8), f("DeviceRevisionNonFunc", 0, 8));
            reg("BuildYearMonth", 0x0042, 16, (2026 << 4) | 11, true, f("Year", 4, 12), f("Month", 0, 4));
            reg("BuildDayHour", 0x0043, 16, (20 << 8) | 14, true, f("Day", 8, 8), f("Hour", 0, 8));
            reg("BuildMinuteSecond", 0x0044, 16, (32 << 8) | 5, true, f("Minute", 8, 8), f("Second", 0, 8));
            reg("FactoryYear", 0x0045, 16, 2026, true, f("Year", 0, 16));
            reg("FactoryMonthDay", 0x0046, 16, (12 << 8) | 1, true, f("Month", 8, 8), f("Day", 0, 8));
            reg("FactoryHourMinute", 0x0047, 16, (9 << 8) | 45, true, f("Hour", 8, 8), f("Minute", 0, 8));
            reg("FactoryTimezone", 0x0048, 16, 1, true, f("Timezone", 0, 16, 1, true));
            reg("CpldVersion", 0x0049, 16, (2 << 8) | (1 << 4) | 0, true, f("Major", 8, 8), f("Minor", 4, 4), f("NonFunctional", 0, 4));
            reg("FactoryMacAddr_5_4", 0x004A, 16, 0, true, f("HighByte", 8, 8), f("LowByte", 0, 8));
            reg("FactoryMacAddr_3_2", 0x004B, 16, 0, true, f("HighByte", 8, 8), f("LowByte", 0, 8));
            reg("FactoryMacAddr_1_0", 0x004C, 16, 0, true, f("HighByte", 8, 8), f("LowByte", 0, 8));
            reg("LensFx", 0x0050, 16, 22150, true, f("LensFx", 0, 16, 0.01));
            reg("LensFy", 0x0051, 16, 22170, true, f("LensFy", 0, 16, 0.01));
            reg("LensCx", 0x0052, 16, 16020, true, f("LensCx", 0, 16, 0.01));
            reg("LensCy", 0x0053, 16, 11890, true, f("LensCy", 0, 16, 0.01));
            reg("LensK1", 0x0054, 16, unchecked((ushort)-1520), true, f("LensK1", 0, 16, 0.0001, true));
            reg("LensK2", 0x0055, 16, 310, true, f("LensK2", 0, 16, 0.0001, true));
            reg("LensK3", 0x0056, 16, 0, true, f("LensK3", 0, 16, 0.0001, true));
            reg("LensP1", 0x0057, 16, 12, true, f("LensP1", 0, 16, 0.0001, true));
            reg("LensP2", 0x0058, 16, unchecked((ushort)-7), true, f("LensP2", 0, 16, 0.0001, true));
            reg("LensTx", 0x0059, 16, 125, true, f("LensTx", 0, 16, 0.1, true));
            reg("LensTy", 0x005A, 16, 0, true, f("LensTy", 0, 16, 0.1, true));
            reg("LensTz", 0x005B, 16, 0, true, f("LensTz", 0, 16, 0.1, true));
            reg("LensRx", 0x005C, 16, 0, true, f("LensRx", 0, 16, 0.01, true));
            reg("LensRy", 0x005D, 16, 0, true, f("LensRy", 0, 16, 0.01, true));
            reg("LensRz", 0x005E, 16, 0, true, f("LensRz", 0, 16, 0.01, true));
            reg("Status2", 0x00FE, 16, 0, true, f("SerdesError", 0, 1), f("CaptureError", 1, 1));
            reg("LorvedorStreamAutoPlaybackSpeed", 0x0100, 32, 100, false, f("LorvedorStreamAutoPlaybackSpeed", 0, 32, 0.01, true));
            reg("LorvedorStreamPos", 0x0102, 32, 0);
            reg("LorvedorStreamPosIncrement", 0x0104, 32, 0, false, f("LorvedorStreamPosIncrement", 0, 32, 1, true));
            reg("LorvedorStreamTotalFrameCount", 0x0106, 32, 0, true);

            frameTable(1, table1);
            frameTable(2, table2);
        }

        /// <summary>
        /// One frame table: its frame registers at base + 2k, then one block of phase registers per
        /// phase. Both tables start out equal: 4 phases, 20 MHz at TIM clock 40 MHz, 320x240 pixels,
        /// about 30 frames per second, metadata 1 on.
        /// </summary>
        private static void frameTable(int n, int baseAddress)
        {
            string t = "t" + n + "_";
            reg(t + "settings", baseAddress, 16, 3 | (1 << 10), false, f("PHASE_COUNT", 0, 3), f("binning", 3, 2), f("FLIP", 6, 1), f("MIRROR", 7, 1),
                f("EN_TEST_ROW", 8, 1), f("EN_TEST_ADC", 9, 1), f("EN_META1", 10, 1), f("EN_META2", 11, 1));
            reg(t + "mode", baseAddress + 2, 16, (2 << 6) | (2 << 9), false, f("TRIGGER_MODE", 0, 2), f("N_DIV", 6, 3), f("R_DIV", 9, 3));
            reg(t + "roi_start", baseAddress + 4, 16, 0, false, f("X_START", 0, 8), f("Y_START", 8, 8));
            reg(t + "roi_size", baseAddress + 6, 16, 20 | (240 << 8), false, f("X_SIZE", 0, 8), f("Y_SIZE", 8, 8));
            reg(t + "idletime0", baseAddress + 8, 16, 11248);
            reg(t + "idletime1", baseAddress + 10, 16, 7);
            reg(t + "upper_limit", baseAddress + 12, 12, 4000);
            reg(t + "lower_limit", baseAddress + 14, 12, 100);
            reg(t + "bx_latch", baseAddress + 16, 16, 0, false, f("GainMode", 2, 2));
            for (int p = 0; p < maxPhases; p++)
            {
                int phaseBase = baseAddress + 2 * tableRegisters.Length + p * 2 * phaseRegisters.Length;
                ulong[] defaults = { (ulong)p, 10000, 0, 100, 50 };
                for (int j = 0; j < phaseRegisters.Length; j++)
                    reg(t + "p" + p + "_" + phaseRegisters[j], phaseBase + 2 * j, 16, defaults[j]);
            }
        }

        private static FieldDef f(string name, int shift, int width, double scale = 1, bool signed = false)
        {
            return new FieldDef() { name = name, shift = shift, width = width, scale = scale, signed = signed };
        }

        private static void reg(string name, int address, int width, ulong defaultValue, bool readOnly = false, params FieldDef[] fields)
        {
            var def = new RegisterDef() { name = name, address = address, width = width, readOnly = readOnly, defaultValue = defaultValue };
            if (fields.Length == 0)
                def.fields.Add(f(name, 0, width));
            else
                def.fields.AddRange(fields);
            registers_.Add(def);
            byName_.Add(name, def);
            byAddress_.Add(address, def);
        }

        /// <summary>
        /// The register at an address; an address without a named register gives a plain 16-bit
        /// word.
        /// </summary>
        public static RegisterDef at(int address)
        {
            if (byAddress_.TryGetValue(address, out RegisterDef def))
                return def;
            var word = new RegisterDef() { name = "0x" + address.ToString("X4"), address = address };
            word.fields.Add(f("Value", 0, 16));
            return word;
        }

        /// <summary>
        /// Finds a register by name (case ignored), by "address: name", or by an address in decimal
        /// or 0x-hex.
        /// </summary>
        public static RegisterDef find(string denotation)
        {
            string text = (denotation ?? "").Trim();
            Match m = Regex.Match(text, @"^(\d+)\s*:\s*(\S.*)$");
            if (m.Success)
            {
                RegisterDef named = find(m.Groups[2].Value);
                if (named.address != int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
                    throw new ArgumentException("Register " + named.name + " is not at address " + m.Groups[1].Value);
                return named;
            }
            if (byName_.TryGetValue(text, out RegisterDef def))
                return def;
            if (Regex.IsMatch(text, "^0x[0-9a-fA-F]+$"))
                return at(int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            if (Regex.IsMatch(text, @"^\d+$"))
                return at(int.Parse(text, CultureInfo.InvariantCulture));
            throw new ArgumentException("Unknown register: " + denotation);
        }
    }
}
