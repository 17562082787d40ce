using System;
using System.Collections.Generic;
using Lorvedor.Settings;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// A window that hosts modules and a plugin menu: the main window, or a tool window such as the
    /// Visualizer.
    /// </summary>
    public interface IModuleHost
    {
        MasterSettings masterSettings { get; }
        PluginSettings pluginSettings { get; }

        /// <summary>
        /// Changes of the host's own settings: the master settings for the main window, the
        /// plugin's settings for a tool window.
        /// </summary>
        void hookSettingChanged(SettingChangedDelegate settingChanged);
        void unhookSettingChanged(SettingChangedDelegate settingChanged);

        void closeModule(Module module);
        void cloneModule(Module module);
        void showDeviceInfo();

        /// <summary>
        /// Opens a tool window (or brings the open one to front); a null type is reported as not
        /// included in this release.
        /// </summary>
        object openPlugin(Type type, object lorvedorTofApi, Dictionary<string, object> dicParent);
    }
}
