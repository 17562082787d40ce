/*
 * Reads and changes the timing setup of a device through named register reads and writes on a
 * LorvedorTofApi instance. The device keeps two frame tables, and bit 0 of adc_delay_ft selects
 * the active one (clear means table 1, set means table 2). The getters read only the active table.
 * The setters work in three steps: copyActiveFrameTable copies the active table into the inactive
 * one, the setter reads current values from the still-active table and writes the changed fields
 * into the copy, and switchTable then flips bit 0 so the copy goes live in one step. The class
 * holds no state of its own, and resetTofCc stands apart, starting a device command and polling
 * for its result.
 */
using LorvedorTofApiExt;
using LorvedorTofApiExt.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lorvedor.Plugins
{
    public static class Evk7512xConfigurationHelper
    {

        /// <summary>
        /// Returns the table number as a string, used as n in names like tn_mode. With active=true
        /// it gives "2" when bit 0 is set and "1" when it is clear; with active=false it gives the
        /// other table.
        /// </summary>
        internal static string getFrameTableInd(LorvedorTofApi lorvedorTofApi, bool active) {
            bool flag = (lorvedorTofApi.readRegister("adc_delay_ft").rawValue & 1UL) > 0UL; // frame table index of active table
            if (!(flag ^ active)) {
                return "2";
            } else {
                return "1";
            }
        }

        private static int getPhaseCount(LorvedorTofApi lorvedorTofApi, string tableInd) {
          if (tableInd == null) {
            throw new ArgumentException("table index is null!");
          }
          // The low 3 bits of tn_settings hold the phase count minus one, so the result is 1 to 8;
          // for example, bits 011 give 4 phases.
          int phaseCount = (int)(lorvedorTofApi.readRegister("t"+tableInd+"_settings").rawValue & 0x7) + 1;
          if (phaseCount == 0) {
            throw new Exception("Phase count is 0!");
          }
          return phaseCount;
        }

        /// <summary>
        /// Copies the active frame table register block into the inactive table and returns the
        /// inactive table's number. The copy stays inactive until switchTable is called, so the
        /// setters can change it without touching the live table.
        /// </summary>
        internal static string copyActiveFrameTable(LorvedorTofApi lorvedorTofApi) {
            int frameTableInd = (int)(lorvedorTofApi.readRegister("adc_delay_ft").rawValue & 1UL); // frame table index of active table
            int frameTableIndInac = (1 - frameTableInd); // frame table index of inactive table
            // Converts the 0/1 bit value into the table numbers 1/2 that appear in register names.
            frameTableInd += 1;
            frameTableIndInac += 1;

            // copy frame table
            int framesettings = lorvedorTofApi.newRegister("T" + frameTableInd + "_SETTINGS").address; // from
            int framesettingsInac = lorvedorTofApi.newRegister("T" + frameTableIndInac + "_SETTINGS").address; // to

            // determine the number of registers to copy
            int phaseSetupCnt = lorvedorTofApi.newRegister("T" + frameTableInd + "_P0_SETTINGS").address;
            // Lengths come from the address gaps between consecutive named registers. Values are
            // written at framesettingsInac + i, so the code relies on the inactive table having
            // the same layout from its own base address.
            int frameCopyLen = (phaseSetupCnt - framesettings)/2; // /2 because int16

            int phaseCopyLen = (lorvedorTofApi.newRegister("T" + frameTableInd + "_P1_SETTINGS").address - phaseSetupCnt)/2; // /2 because int16
            
            int phaseCount = getPhaseCount(lorvedorTofApi, frameTableInd.ToString()); // number of phases per frame
            int copyLen = frameCopyLen + phaseCopyLen * phaseCount;
            // Example: a frame gap giving 16 and a phase gap giving 8, with 4 phases, gives 16 +
            // 32 = 48, then 48 * 2 - 1 = 95 registers read.
            copyLen = copyLen * 2 - 1; // Only copy necessary registers

            // copy whole frame table at once
            Register[] regsSrc = lorvedorTofApi.readRegisters(framesettings, copyLen);
            Register[] regsInac = new Register[regsSrc.Length];
            for (int i = 0; i < regsSrc.Length; i++) {
                // Each destination register gets the same offset from the inactive base that its
                // source has from the active base.
                regsInac[i] = lorvedorTofApi.newRegister(framesettingsInac + i);
                regsInac[i].rawValue = regsSrc[i].rawValue;
            }
            // All copied values go out in a single writeRegisters call, after every source value
            // has been read.
            lorvedorTofApi.writeRegisters(regsInac);

            // Callers treat this number as the table to modify, then call switchTable to make it
            // active.
            return frameTableIndInac.ToString();
        }

        /// <summary>
        /// Toggles bit 0 of adc_delay_ft, which swaps the active and inactive frame tables.
        /// </summary>
        internal static void switchTable(LorvedorTofApi lorvedorTofApi) {
            Register adcDelayFt = lorvedorTofApi.readRegister("adc_delay_ft");

            if ((adcDelayFt.rawValue & 0x01UL) > 0UL)
            {
                adcDelayFt.rawValue = (adcDelayFt.rawValue & (~0x01UL)); // Set to 0 (Frame Table 1)
            }
            else
            {
                adcDelayFt.rawValue = (adcDelayFt.rawValue | 0x01); // Set to 1 (Frame Table 2)
            }
            // The register is read, changed and written back, so every bit other than bit 0 keeps
            // its value.
            adcDelayFt.write();
        }

        /// <summary>
        /// modulationFrequency is in Hz. rDiv and nDiv hold the 3-bit register field values, which
        /// are the divider minus 3, not the dividers themselves.
        /// </summary>
        public struct ModFreq {
            public UInt32 modulationFrequency;
            public int rDiv;
            public int nDiv;
        }
        /// <summary>
        /// Lists the frequencies reachable by changing only the N divider while keeping the active
        /// table's current R divider, sorted ascending.
        /// </summary>
        internal static List<ModFreq> getAllPossibleModulationFrequencies(LorvedorTofApi lorvedorTofApi) {
            Register timClockCurrent = lorvedorTofApi.readRegister("TimClockCurrent");

            string frameTableInd = getFrameTableInd(lorvedorTofApi, true);
            Register t1_mode = lorvedorTofApi.readRegister("t" + frameTableInd + "_mode");
            int rCur = (int)((t1_mode.rawValue & 0x0E00) >> 9) + 3; // This is the current R divider value. Contained in bits 9, 10 and 11
            List<ModFreq> modFreqs = new List<ModFreq>();
            // N runs from 3 to 10, matching the 3-bit field (0 to 7) plus 3. Example:
            // TimClockCurrent 80 and R 4 give 40,000,000 * N / 4, which is 30 MHz for N=3 up to
            // 100 MHz for N=10.
            for (int nVal = 3; nVal <= 10; ++nVal) {
                ModFreq newModFreq = new ModFreq();
                // modulationFrequency = 1,000,000 Hz * TimClockCurrent / 2 * N / R
                newModFreq.modulationFrequency = (UInt32) (1E6d * timClockCurrent.firstAndOnlyField / 2 * nVal / rCur);
                // If two N values give the same truncated frequency, only the first one, with the
                // smaller N, is kept.
                if (modFreqs.Exists(x => {
                    return x.modulationFrequency == newModFreq.modulationFrequency;
                })) {
                    continue;
                }
                // Get the register bit value values.
                newModFreq.rDiv = rCur - 3;
                newModFreq.nDiv = nVal - 3;
                modFreqs.Add(newModFreq);
            }
            // Sort by frequency
            modFreqs.Sort((ModFreq s1, ModFreq s2) => s1.modulationFrequency.CompareTo(s2.modulationFrequency));
            return modFreqs;
        }

        /// <summary>
        /// Reads R from bits 9-11 and N from bits 6-8 of tn_mode, then computes 1E6 *
        /// TimClockCurrent / 2 * N / R. The out values are the real dividers (field + 3), unlike
        /// the field values stored in ModFreq. A null tableInd means the active table.
        /// </summary>
        public static UInt32 getModulationFrequency(LorvedorTofApi lorvedorTofApi, out int rDiv, out int nDiv, string tableInd = null)
        {
            if (tableInd == null) {
                tableInd = getFrameTableInd(lorvedorTofApi, true);
            }

            Register timClockCurrent = lorvedorTofApi.readRegister("TimClockCurrent");
            Register t1_mode = lorvedorTofApi.readRegister("t" + tableInd + "_mode");

            rDiv = (int)((t1_mode.rawValue & 0x0E00) >> 9) + 3;

            nDiv = (int)((t1_mode.rawValue & 0x1C0) >> 6) + 3;

            // Example: TimClockCurrent 80, N 5 and R 4 give 1E6 * 80 / 2 * 5 / 4 = 50,000,000 Hz.
            return (UInt32)(1E6d * timClockCurrent.firstAndOnlyField / 2 * nDiv / rDiv);
        }

        /// <summary>
        /// Picks the listed frequency closest to the request and writes its N field (R stays as it
        /// was) into the copied table, then activates that table. The outs return the real dividers
        /// chosen.
        /// </summary>
        public static void setModulationFrequency(LorvedorTofApi lorvedorTofApi, UInt32 modulationFrequency, out int rDiv, out int nDiv) {
            List<ModFreq> modFreqs = getAllPossibleModulationFrequencies(lorvedorTofApi);

            // Search through all the mod frequencies to find the closest one
            int curMin = Int32.MaxValue;
            int curMinInd = -1;
            // Strict < keeps the first of two equally close candidates, which is the lower one
            // since the list is sorted. Example: 55 MHz between 50 and 60 MHz picks 50 MHz.
            for (int i = 0; i < modFreqs.Count; ++i) {
                int diff;
                if (modFreqs[i].modulationFrequency > modulationFrequency) {
                    diff = (int)(modFreqs[i].modulationFrequency - modulationFrequency);
                } else {
                  diff = (int)(modulationFrequency - modFreqs[i].modulationFrequency);
                }
                if (diff < curMin) {
                    curMin = diff;
                    curMinInd = i;
                }
            }
            if (curMinInd == -1) {
                throw new Exception("setModulationFrequency: could not find a close enough modulation frequency for " + modulationFrequency);
            }

            string frameTableInd = copyActiveFrameTable(lorvedorTofApi);
            // 3 - n gives the other table number, which here is the table that is still active.
            string frameTableIndInac = (1 - (int.Parse(frameTableInd) - 1) + 1).ToString();

            Register t1_mode = lorvedorTofApi.readRegister("t" + frameTableIndInac + "_mode");

            Register t2_mode = lorvedorTofApi.newRegister("t" + frameTableInd + "_mode");

            // The mode is read from the active table and the modified result is written to the
            // copy, so every other mode bit carries over.
            t2_mode.rawValue = (t1_mode.rawValue & ~(ulong)0x0E00); // Clear bits 9, 10 and 11
            t2_mode.rawValue = (t2_mode.rawValue | (uint)(modFreqs[curMinInd].rDiv << 9)); // Set R value appropriately.

            t2_mode.rawValue = (t2_mode.rawValue & ~(ulong)0x1C0); /// Clear bits 6, 7 and 8
            t2_mode.rawValue = (t2_mode.rawValue | (uint)(modFreqs[curMinInd].nDiv << 6)); // Set N value appropriately.
            t2_mode.write();
            
            // The new divider takes effect only here, when the copy becomes the active table.
            switchTable(lorvedorTofApi); // Switch to the updated frame table

            // Adding 3 turns the stored field values back into real divider values, matching
            // getModulationFrequency's outs.
            rDiv = modFreqs[curMinInd].rDiv + 3;
            nDiv = modFreqs[curMinInd].nDiv + 3;
        }

        public static UInt32[] getIntegrationTimes(LorvedorTofApi lorvedorTofApi) {
            UInt32[] integrationTimes;

            // Frequency, phase count and per-phase registers are all read from the active table.
            string frameTableInd = getFrameTableInd(lorvedorTofApi, true);
            UInt32 modulationFrequency = getModulationFrequency(lorvedorTofApi, out _, out _, frameTableInd);

            int phaseCount = getPhaseCount(lorvedorTofApi, frameTableInd);
            integrationTimes = new UInt32[phaseCount];

            for (int i = 0; i < phaseCount; ++i) {
                Register t0_p0_int0 = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_int0");
                Register t0_p0_int1 = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_int1");

                // The 32-bit cycle count is split across int1 (high 16 bits) and int0 (low 16
                // bits), and cycles * 1E6 / frequency gives microseconds. Example: 20000 cycles at
                // 20 MHz give 1000.
                integrationTimes[i] = (UInt32)Math.Round((t0_p0_int1.rawValue << 16 | t0_p0_int0.rawValue) * 1E6 / modulationFrequency);
            }

            return integrationTimes;
        }

        /// <summary>
        /// Sets every phase of the copied table to the same integration time in microseconds, using
        /// the active table's modulation frequency, then activates the copy.
        /// </summary>
        public static void setIntegrationTime(LorvedorTofApi lorvedorTofApi, UInt32 integrationTime) {
            string frameTableIndAct = copyActiveFrameTable(lorvedorTofApi);
            string frameTableInd = (1 - (int.Parse(frameTableIndAct) - 1) + 1).ToString();

            UInt32 modulationFrequency = getModulationFrequency(lorvedorTofApi, out _, out _, frameTableInd);

            int phaseCount = getPhaseCount(lorvedorTofApi, frameTableInd);

            // Example: 5000 us at 24 MHz gives 120000 cycles, split into int0 = 54464 and int1 =
            // 1.
            UInt64 phaseLengthAllPhases = ((UInt64)integrationTime * (UInt64)modulationFrequency) / 1000000;

            UInt64 phaseLengthInt0 = phaseLengthAllPhases & 0xFFFF;
            UInt64 phaseLengthInt1 = phaseLengthAllPhases >> 16;

            // Writes go to the copy returned by copyActiveFrameTable, while frequency and phase
            // count were read from the active table.
            for (int i = 0; i < phaseCount; ++i) {
                lorvedorTofApi.writeRegister("t" + frameTableIndAct + "_p" + i.ToString() + "_int0", phaseLengthInt0);
                lorvedorTofApi.writeRegister("t" + frameTableIndAct + "_p" + i.ToString() + "_int1", phaseLengthInt1);
            }
            switchTable(lorvedorTofApi);
        }

        // Collapse frames into 1 frame phase mode.
        public static bool getContinuousMode(LorvedorTofApi lorvedorTofApi) {
            string frameTableInd = getFrameTableInd(lorvedorTofApi, true);

            Register t1_mode = lorvedorTofApi.readRegister("t" + frameTableInd + "_mode");
            // Bits 0-1 of the active tn_mode: 00 means continuous (true), 01 means not continuous
            // (false), and any other value throws.
            if ((t1_mode.rawValue & 0x03) == 0x00)
            {
                return true;
            }
            else if ((t1_mode.rawValue & 0x03) == 0x01)
            {
                return false;
            }
            else
            {
                throw new Exception("Invalid mode (continuous mode " + (t1_mode.rawValue & 0x03) + ")");
            }
        }

        // Collapse frames into 1 frame phase mode.
        public static void setContinuousMode(LorvedorTofApi lorvedorTofApi, bool continuousMode) {
            // The mode is read from the active table and written to the copy, changing only bits
            // 0-1.
            string frameTableInd = copyActiveFrameTable(lorvedorTofApi);
            string frameTableIndInac = (1 - (int.Parse(frameTableInd) - 1) + 1).ToString();

            Register t2_mode = lorvedorTofApi.newRegister("t" + frameTableInd + "_mode");
            Register t1_mode = lorvedorTofApi.readRegister("t" + frameTableIndInac + "_mode");
            // Set AUTO_REPEAT and COMBINE_FRAMES bits to 0.

            if (continuousMode)
            {
                t2_mode.rawValue = (t1_mode.rawValue & ~(ulong)0x03); // Clear bit1 and bit0
            }
            else
            {
                // Non-continuous mode sets the low two bits to 01, the value getContinuousMode
                // maps to false.
                t2_mode.rawValue = (t1_mode.rawValue & ~(ulong)0x03);
                t2_mode.rawValue = (t2_mode.rawValue | 0x01);
            }
            t2_mode.write();
            switchTable(lorvedorTofApi);
        }

        /// <summary>
        /// Estimates the frames per second of the active table from the frame period in
        /// nanoseconds, which is built from modulation-clock cycles and TimClockCurrent-clock
        /// cycles.
        /// </summary>
        public static float getFrameRate(LorvedorTofApi lorvedorTofApi) {
            string frameTableInd = getFrameTableInd(lorvedorTofApi, true);

            UInt32 modulationFrequency = getModulationFrequency(lorvedorTofApi, out _, out _, frameTableInd);
            int phaseCount = getPhaseCount(lorvedorTofApi, frameTableInd);

            Register timClockCurrent = lorvedorTofApi.readRegister("TimClockCurrent");
            Register t0_settings = lorvedorTofApi.readRegister("t" + frameTableInd + "_settings");
            Register t0_idletime0 = lorvedorTofApi.readRegister("t" + frameTableInd + "_idletime0");
            Register t0_idletime1 = lorvedorTofApi.readRegister("t" + frameTableInd + "_idletime1");
            Register t0_roi_size = lorvedorTofApi.readRegister("t" + frameTableInd + "_roi_size");

            // The low byte of roi_size, times 16, gives row cycles per subframe; the next byte
            // gives subframes per frame.
            UInt64 numberRowCyclesPerSubframe = (t0_roi_size.rawValue & 0xFF) * 16;
            UInt64 subframesPerFrame = (t0_roi_size.rawValue >> 8) & 0xFF;

            // The table's 32-bit idle time plus 6 cycles starts the count of modulation-clock
            // cycles.
            UInt64 frameTime = ((t0_idletime1.rawValue << 16) | t0_idletime0.rawValue) + 6;

            UInt64 frameMode0 = 0;
            UInt64 extraSubframes = 0;
            for (int i = 0; i < phaseCount; ++i) {
                Register tn_pm_int0 = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_int0");
                Register tn_pm_int1 = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_int1");
                Register tn_pm_idle = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_idle");
                Register tn_pm_setup = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_setup");

                frameTime += ((tn_pm_int1.rawValue << 16) | tn_pm_int0.rawValue);

                // These TimClockCurrent-clock cycles are added once per phase. Each enabled
                // metadata row or test row adds one subframe's rows, and the ADC test adds eight.
                extraSubframes += numberRowCyclesPerSubframe * subframesPerFrame;
                // The field name used depends on which one the settings register defines: the
                // *_METADATA_ON name if present, otherwise the EN_META name.
                if (t0_settings.hasField("1ST_METADATA_ON")) {
                    if (t0_settings["1ST_METADATA_ON"] > 0) {
                        extraSubframes += numberRowCyclesPerSubframe;
                    }
                } else {
                    if (t0_settings["EN_META1"] > 0) {
                        extraSubframes += numberRowCyclesPerSubframe;
                    }
                }
                if (t0_settings.hasField("2ND_METADATA_ON")) {
                    if (t0_settings["2ND_METADATA_ON"] > 0) {
                        extraSubframes += numberRowCyclesPerSubframe;
                    }
                } else {
                    if (t0_settings["EN_META2"] > 0) {
                        extraSubframes += numberRowCyclesPerSubframe;
                    }
                }
                if (t0_settings["EN_TEST_ROW"] > 0) {
                    extraSubframes += numberRowCyclesPerSubframe;
                }
                if (t0_settings["EN_TEST_ADC"] > 0) {
                    extraSubframes += 8 * numberRowCyclesPerSubframe;
                }

                // Each phase adds its integration cycles, its idle count plus 6 and its setup
                // count plus 1.
                frameTime += tn_pm_idle.rawValue + 6;

                frameTime += tn_pm_setup.rawValue + 1;

                // A fixed 10200 ns is added per phase on top of the cycle-based time.
                frameMode0 += 10200; // Initialise + first unused pulse
            }
            // Converts modulation cycles to ns. Example: 200,000 cycles at 20 MHz give 10,000,000
            // ns.
            frameMode0 += (UInt64)(1E9 * frameTime / modulationFrequency);
            // Converts TimClockCurrent cycles to ns, treating TimClockCurrent as MHz, the same
            // scale used in the frequency formula.
            frameMode0 += (UInt64)(1E9 * extraSubframes / (1E6 * timClockCurrent.firstAndOnlyField));

            // For example, a 10,000,000 ns period gives 100 frames per second.
            return (float)(1000000000.0f / frameMode0);
        }

        /// <summary>
        /// Computes the active table's frame period without the table-level idle time, then writes
        /// an idle time into the copy that stretches the period to 1/frameRate, and activates the
        /// copy.
        /// </summary>
        public static void setFrameRate(LorvedorTofApi lorvedorTofApi, float frameRate)
        {
            string frameTableIndAct = copyActiveFrameTable(lorvedorTofApi);
            string frameTableInd = (1 - (int.Parse(frameTableIndAct) - 1) + 1).ToString();

            UInt32 modulationFrequency = getModulationFrequency(lorvedorTofApi, out _, out _, frameTableInd);
            int phaseCount = getPhaseCount(lorvedorTofApi, frameTableInd);

            Register timClockCurrent = lorvedorTofApi.readRegister("TimClockCurrent");
            Register t1_settings = lorvedorTofApi.readRegister("t" + frameTableInd + "_settings");
            Register t1_roi_size = lorvedorTofApi.readRegister("t" + frameTableInd + "_roi_size");

            UInt64 numberRowCyclesPerSubframe = (t1_roi_size.rawValue & 0xFF) * 16;
            UInt64 subframesPerFrame = (t1_roi_size.rawValue >> 8) & 0xFF;

            // Starts at 0 rather than at the idle registers, since the idle time is the value
            // being solved for.
            UInt64 frameTime = 0;

            UInt64 frameMode0 = 0;
            UInt64 extraSubframes = 0;
            for (int i = 0; i < phaseCount; ++i)
            {
                Register tn_pm_int0 = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_int0");
                Register tn_pm_int1 = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_int1");
                Register tn_pm_idle = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_idle");
                Register tn_pm_setup = lorvedorTofApi.readRegister("t" + frameTableInd + "_p" + i.ToString() + "_setup");

                frameTime += ((tn_pm_int1.rawValue << 16) | tn_pm_int0.rawValue);
                extraSubframes += numberRowCyclesPerSubframe * subframesPerFrame;
                if (t1_settings.hasField("1ST_METADATA_ON"))
                {
                    if (t1_settings["1ST_METADATA_ON"] > 0)
                    {
                        extraSubframes += numberRowCyclesPerSubframe;
                    }
                }
                else
                {
                    if (t1_settings["EN_META1"] > 0)
                    {
                        extraSubframes += numberRowCyclesPerSubframe;
                    }
                }
                if (t1_settings.hasField("2ND_METADATA_ON"))
                {
                    if (t1_settings["2ND_METADATA_ON"] > 0)
                    {
                        extraSubframes += numberRowCyclesPerSubframe;
                    }
                }
                else
                {
                    if (t1_settings["EN_META2"] > 0)
                    {
                        extraSubframes += numberRowCyclesPerSubframe;
                    }
                }
                if (t1_settings["EN_TEST_ROW"] > 0)
                {
                    extraSubframes += numberRowCyclesPerSubframe;
                }
                if (t1_settings["EN_TEST_ADC"] > 0)
                {
                    extraSubframes += 8 * numberRowCyclesPerSubframe;
                }

                frameTime += tn_pm_idle.rawValue + 6;

                frameTime += tn_pm_setup.rawValue + 1;

                frameMode0 += 10200; // Initialise + first unused pulse
            }
            frameMode0 += (UInt64)(1E9 * frameTime / modulationFrequency);
            frameMode0 += (UInt64)(1E9 * extraSubframes / (1E6 * timClockCurrent.firstAndOnlyField));

            // The gap is clamped to 0 in double before the cast, so a rate faster than the busy
            // time allows gives no idle time. Example: 30 fps gives 33,333,333 ns, minus
            // 20,000,000 ns busy, leaving 13,333,333 ns.
            UInt64 idleTime = (UInt64)Math.Max(0d, 1E9/frameRate - frameMode0); // idletime irrelevant as its in the last phase.
            // Converts ns to modulation cycles: continuing the example at 20 MHz, 13,333,333 ns
            // gives 266666 cycles.
            UInt64 idleCount = Math.Max((UInt64)0, idleTime * modulationFrequency / 1000000000) ; // t * modulation_frequency

            Register t1_t0_idletime0 = lorvedorTofApi.newRegister("t" + frameTableIndAct + "_idletime0");
            // The count is split into two 16-bit halves: 266666 becomes idletime0 = 4522 and
            // idletime1 = 4.
            t1_t0_idletime0.rawValue = idleCount & 0xFFFF;
            t1_t0_idletime0.write();
            Register t1_t0_idletime1 = lorvedorTofApi.newRegister("t" + frameTableIndAct + "_idletime1");
            t1_t0_idletime1.rawValue = (idleCount >> 16) & 0xFFFF;
            t1_t0_idletime1.write();
            switchTable(lorvedorTofApi);
        }
        public static void resetTofCc(LorvedorTofApi lorvedorTofApi) {
            // The password write comes first, then the command write; the result is read back from
            // CmdExecResult.
            lorvedorTofApi.writeRegister("CmdEnablePassword", 0x1E5E); // 0x1E5E
            lorvedorTofApi.writeRegister("CmdExec", 0xE5E1); // 0xE5E1

            // 15 polls one second apart, so the wait lasts about 15 seconds before
            // TimeoutException, counting polls whose read failed.
            int tryCnt = 15;
            while (true) {
                if (tryCnt-- <= 0) {
                    throw new TimeoutException("Timeout resetting ToF CC");
                }
                Thread.Sleep(1000);
                // A result of 0 means still running and 1 means done; any other value ends the
                // wait with an error. A failed read is ignored, so polling goes on until a value
                // is read or the tries run out.
                Register cmdExecResult;
                try {
                    cmdExecResult = lorvedorTofApi.readRegister("CmdExecResult");
                } catch {
                    continue;
                }
                if (cmdExecResult.rawValue == 0x00UL) {
                    continue;
                }
                if (cmdExecResult.rawValue != 0x01UL) {
                    throw new Exception("Invalid value in command exec result register: "+cmdExecResult.rawValue);
                }
                // Success!
                break;
            }
        }
    }
}
