/*
 * Checks that master settings holding API settings and two plugin entries survive a save and load
 * through a temporary file. The reloaded dictionary is read back in two parts. One is a list of
 * per-plugin dictionaries tagged with PluginType, and the other is an API settings dictionary that
 * builds a new API, so both halves of the saved state are verified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using LorvedorTofApiExt;
using LorvedorTofApiExt.C;
using Xunit;

namespace Lorvedor.Tests
{
    /// <summary>
    /// Plugin settings declared the way VisualizerSettings declares its own.
    /// </summary>
    public class SamplePluginSettings : PluginSettings
    {
        public SamplePluginSettings(MasterSettings masterSettings, LorvedorTofApiSettings lorvedorTofApiSettings, string pluginType)
            : base(masterSettings, lorvedorTofApiSettings, pluginType)
        {
            // Runs after the base constructor; the test calls init only once construction has
            // finished.
            collectProperties();
        }

        /// <summary>
        /// Default 420. PosX is the saved value and posX the validated one, and setting posX to 100
        /// makes the saved dictionary hold PosX = 100.0.
        /// </summary>
        private SettingPlain<double> posX_ = new SettingPlain<double>(420);
        [Persistent] public double PosX { get { return posX_.targetVal; } set { posX_.setTarget(value); } }
        [Validated] public double posX { get { return posX_.sourceVal; } set { posX_.setSource(value); } }
    }

    public class PluginFrameworkTests
    {
        /// <summary>
        /// Shared and never changed; it serves both as the initial values for init and as the
        /// fallback when a key is missing.
        /// </summary>
        private static readonly Dictionary<string, object> empty = new Dictionary<string, object>();

        [Fact]
        public void SavedMasterSettingsGiveBackThePluginsAndTheApiSettings()
        {
            var master = new MasterSettings();
            master.init(empty);
            var api = new LorvedorTofApiExt.LorvedorTofApiExt(empty);
            // the main window's frame and queue mode combos list the enum names
            Assert.Equal("DistAmp", api.settings.ConfigFrameMode);
            Assert.Equal("DropOldest", api.settings.ConfigQueueMode);
            api.settings.configInterfaceType = InterfaceType.Bltstream;
            api.settings.configBltstreamFilename = "recording.bltstream";
            // The same settings object is also handed to each plugin settings constructor below.
            master.LorvedorTofApiSettings = api.settings;
            var visualizer = new SamplePluginSettings(master, api.settings, "Visualizer");
            visualizer.init(empty);
            visualizer.posX = 100;
            // A plain PluginSettings declares no extra properties, so only its PluginType
            // identifies it after the reload.
            var discovery = new PluginSettings(master, api.settings, "Discovery");
            discovery.init(empty);
            master.PluginsSettings.Add(visualizer);
            master.PluginsSettings.Add(discovery);
            // A new Guid per run keeps concurrent runs from sharing a file, and finally deletes it
            // even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "lorvedor-" + Guid.NewGuid() + ".settings");
            try
            {
                Settings.Settings.save(master.getPersistentDic(), file);
                Dictionary<string, object> dic = Settings.Settings.load(file);

                // read back the way CyveTro's start reads them
                var plugins = Settings.Settings.tryGetSetting<List<Dictionary<string, object>>>("PluginsSettings", dic, null);
                // Entries come back in the order they were added.
                Assert.Equal(new[] { "Visualizer", "Discovery" }, plugins.Select(d => (string)d["PluginType"]));
                Assert.Equal(100.0, plugins[0]["PosX"]);
                var restored = new LorvedorTofApiExt.LorvedorTofApiExt(Settings.Settings.tryGetSetting("LorvedorTofApiSettings", dic, empty));
                Assert.Equal(InterfaceType.Bltstream, restored.settings.configInterfaceType);
                Assert.Equal("recording.bltstream", restored.settings.configBltstreamFilename);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
