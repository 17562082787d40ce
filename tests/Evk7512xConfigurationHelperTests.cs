/*
 * Runs the EVK7512x configuration helper against the device the API reaches. xUnit makes a new
 * class instance for each test, so the constructor connects a fresh API and Dispose disconnects
 * it. Every setter test first sees table 0 active and then table 1. This shows that the helper
 * writes new values into the inactive register table and then switches to it, while getters read
 * the active table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lorvedor.Plugins;
using LorvedorTofApiExt;
using Xunit;

namespace Lorvedor.Tests
{
    /// <summary>
    /// The EVK helper's jobs against the simulated EVK7512x the API connects to by default.
    /// </summary>
    public class Evk7512xConfigurationHelperTests : IDisposable
    {
        /// <summary>
        /// Built with an empty settings dictionary, so only the API's defaults apply.
        /// </summary>
        private readonly LorvedorTofApi api_ = new LorvedorTofApiExt.LorvedorTofApiExt(new Dictionary<string, object>());

        public Evk7512xConfigurationHelperTests()
        {
            api_.connect();
        }

        public void Dispose()
        {
            api_.disconnect();
        }

        /// <summary>
        /// Bit 0 of adc_delay_ft gives the active table: 0 before any change and 1 after one setter
        /// call.
        /// </summary>
        private ulong activeTable => api_.readRegister("adc_delay_ft").rawValue & 1;

        [Fact]
        public void ModulationFrequencyGoesToTheNearestDividersAndSwitchesTables()
        {
            Assert.Equal(0UL, activeTable);
            // Table 0 starts at 20 MHz.
            Assert.Equal(20000000u, Evk7512xConfigurationHelper.getModulationFrequency(api_, out int rDiv, out int nDiv));

            // 40 MHz TIM clock with R = 5 gives 4 MHz steps; 16.3 MHz is nearest to N = 4.
            Evk7512xConfigurationHelper.setModulationFrequency(api_, 16300000, out rDiv, out nDiv);

            Assert.Equal(1UL, activeTable);
            Assert.Equal(16000000u, Evk7512xConfigurationHelper.getModulationFrequency(api_, out rDiv, out nDiv));
            Assert.Equal(5, rDiv);
            Assert.Equal(4, nDiv);
            // With the extra argument "1", the helper reads values the switch did not rewrite, and
            // these still give the earlier 20 MHz.
            Assert.Equal(20000000u, Evk7512xConfigurationHelper.getModulationFrequency(api_, out rDiv, out nDiv, "1"));

            api_.writeRegister("TimClock", 80);
            // The frequency is recomputed from the current TimClock register. Writing 80 doubles
            // the clock, so with the same dividers the 16 MHz result becomes 32 MHz.
            Assert.Equal(32000000u, Evk7512xConfigurationHelper.getModulationFrequency(api_, out rDiv, out nDiv));
        }

        [Fact]
        public void IntegrationTimeIsWrittenToEveryPhaseOfTheCopy()
        {
            Evk7512xConfigurationHelper.setIntegrationTime(api_, 300);

            Assert.Equal(1UL, activeTable);
            Assert.Equal(new uint[] { 300, 300, 300, 300 }, Evk7512xConfigurationHelper.getIntegrationTimes(api_));
            // the table that was active keeps its times
            Assert.Equal(10000UL, api_.readRegister("t1_p3_int0").rawValue);
        }

        [Fact]
        public void IntegrationTimeTooLongIsRefusedAndNothingSwitches()
        {
            // The limit is checked before anything is written, so the table stays 0 and all four
            // times keep the default 500.
            Assert.Throws<ArgumentOutOfRangeException>(() => Evk7512xConfigurationHelper.setIntegrationTime(api_, uint.MaxValue));

            Assert.Equal(0UL, activeTable);
            Assert.Equal(new uint[] { 500, 500, 500, 500 }, Evk7512xConfigurationHelper.getIntegrationTimes(api_));
        }

        [Fact]
        public void FrameRateReadsBackWhatWasSet()
        {
            // The last argument is the number of decimal places compared, so the default rate must
            // be 30 to one decimal.
            Assert.Equal(30, Evk7512xConfigurationHelper.getFrameRate(api_), 1);

            Evk7512xConfigurationHelper.setFrameRate(api_, 20);

            Assert.Equal(1UL, activeTable);
            Assert.Equal(20, Evk7512xConfigurationHelper.getFrameRate(api_), 2);

            // faster than the phases allow: no idle time is left
            Evk7512xConfigurationHelper.setFrameRate(api_, 1000);
            // OR-ing both idle registers gives zero only if each of them is zero.
            Assert.Equal(0UL, api_.readRegister("t1_idletime0").rawValue | api_.readRegister("t1_idletime1").rawValue);
        }

        [Fact]
        public void TriggeredModeReadsBackAndAnInvalidModeIsReported()
        {
            Assert.True(Evk7512xConfigurationHelper.getContinuousMode(api_));

            Evk7512xConfigurationHelper.setContinuousMode(api_, false);

            Assert.Equal(1UL, activeTable);
            Assert.False(Evk7512xConfigurationHelper.getContinuousMode(api_));

            // Writing 3 into the mode bits of t2_mode gives a mode the getter does not accept, so
            // it throws with the raw value in its message.
            api_.writeRegister("t2_mode", 3, 2, 2);
            var error = Assert.Throws<Exception>(() => Evk7512xConfigurationHelper.getContinuousMode(api_));
            Assert.Equal("Invalid mode (continuous mode 3)", error.Message);
        }

        [Fact]
        public void ResetTofCcWaitsForTheDeviceAndReportsARejectedCommand()
        {
            Evk7512xConfigurationHelper.resetTofCc(api_);
            // resetTofCc returns once the device reports 1 in CmdExecResult.
            Assert.Equal(1UL, api_.readRegister("CmdExecResult").rawValue);

            // A command without its password, sent while the reset runs, makes the device report 2.
            var interfering = new Thread(() => { Thread.Sleep(200); api_.writeRegister("CmdExec", 0); });
            interfering.Start();
            var error = Assert.Throws<Exception>(() => Evk7512xConfigurationHelper.resetTofCc(api_));
            // Joining before the test ends keeps the thread from writing to the API after Dispose
            // has disconnected it.
            interfering.Join();
            Assert.Equal("Invalid value in command exec result register: 2", error.Message);
        }
    }
}
