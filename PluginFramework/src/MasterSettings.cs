using System.Collections.Generic;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.Settings;
using LorvedorTofApiExt;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// Settings of the whole program. Saved, they hold the open tool windows' settings under
    /// "PluginsSettings" (each with its "PluginType") and the API's under "LorvedorTofApiSettings".
    /// </summary>
    public class MasterSettings : Settings.Settings
    {
        public MasterSettings()
        {
            collectProperties();
        }

        protected SettingPlain<ProgramMode> programMode_ = new SettingPlain<ProgramMode>(ProgramMode.normal);
        [Persistent]
        public ProgramMode ProgramMode
        {
            get => programMode_.targetVal;
            set => programMode_.setTarget(value, nameof(ProgramMode));
        }
        [Validated]
        public ProgramMode programMode
        {
            get => programMode_.sourceVal;
            set => programMode_.setSource(value, nameof(programMode));
        }

        protected List<PluginSettings> pluginsSettings_ = new List<PluginSettings>();
        [Nested]
        public List<PluginSettings> PluginsSettings { get => pluginsSettings_; set => setNotPersistent(ref pluginsSettings_, value); }

        /// <summary>
        /// The API's own settings instance, so edits bound here reach the device.
        /// </summary>
        protected LorvedorTofApiSettings lorvedorTofApiSettings_;
        [Nested]
        public LorvedorTofApiSettings LorvedorTofApiSettings { get => lorvedorTofApiSettings_; set => setNotPersistent(ref lorvedorTofApiSettings_, value); }
    }
}
