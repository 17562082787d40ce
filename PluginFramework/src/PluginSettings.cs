using Lorvedor.Settings;
using LorvedorTofApiExt;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// Base of a tool window's settings. Its persistent "PluginType" tells the host which tool to
    /// open with them at the next start.
    /// </summary>
    public class PluginSettings : Settings.Settings
    {
        public PluginSettings(MasterSettings masterSettings, LorvedorTofApiSettings lorvedorTofApiSettings, string pluginType)
        {
            MasterSettings = masterSettings;
            pluginType_ = new SettingStringString(pluginType);
            collectProperties();
        }

        public MasterSettings MasterSettings { get; }

        protected SettingStringString pluginType_;
        [Persistent]
        public string PluginType
        {
            get => pluginType_.targetVal;
            set => pluginType_.setTarget(value, nameof(PluginType));
        }
    }
}
