using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorvedor.PluginFramework.Enums;
using LorvedorTofApiExt;
using LorvedorTofApiExt.C;

namespace Lorvedor.PluginFramework.Modules
{
    /// <summary>
    /// The menu of the main window and of the tool windows: tools, configuration mode, device
    /// info, frame modes, the caller's own items and the program-mode indicator.
    /// </summary>
    public class PluginMenu : Menu
    {
        private readonly LorvedorTofApi lorvedorTofApi_;
        private readonly IModuleHost moduleHost_;
        private readonly List<Action> onProgramMode_ = new List<Action>();

        public PluginMenu(LorvedorTofApi lorvedorTofApi, IModuleHost moduleHost)
        {
            lorvedorTofApi_ = lorvedorTofApi;
            moduleHost_ = moduleHost;
            VerticalAlignment = VerticalAlignment.Top;
            Loaded += (sender, e) => moduleHost_.masterSettings.hookSettingChanged(masterSettingChanged);
            Unloaded += (sender, e) => moduleHost_.masterSettings.unhookSettingChanged(masterSettingChanged);
        }

        private ProgramMode programMode
        {
            get => moduleHost_.masterSettings.programMode;
            set => moduleHost_.masterSettings.programMode = value;
        }

        /// <summary>
        /// "Tools": one item per tool window found, opening it through the host.
        /// </summary>
        public void addMenuItemTools()
        {
            var tools = new MenuItem() { Header = "Tools" };
            foreach (Type type in Plugin.allPluginTypes)
                tools.Items.Add(newToolItem(type, Plugin.getDisplayName(type.Name)));
            Items.Add(tools);
        }

        /// <summary>
        /// One item that opens the tool; a null type (tool not there) is reported by the host.
        /// </summary>
        public MenuItem addMenuItemTool(Type type, string displayName)
        {
            MenuItem item = newToolItem(type, displayName);
            Items.Add(item);
            return item;
        }

        /// <summary>
        /// "Configuration": enters and leaves configuration mode (the host then shows its log and
        /// settings) and opens the device info.
        /// </summary>
        public void addConfiguration()
        {
            var configuration = new MenuItem() { Header = "Configuration" };
            var mode = new MenuItem() { Header = "Configuration mode", IsCheckable = true };
            mode.Click += (sender, e) => programMode = mode.IsChecked ? ProgramMode.configModule : ProgramMode.normal;
            onProgramMode_.Add(() => mode.IsChecked = programMode == ProgramMode.configModule);
            configuration.Items.Add(mode);
            var deviceInfo = new MenuItem() { Header = "Device info" };
            deviceInfo.Click += (sender, e) => moduleHost_.showDeviceInfo();
            configuration.Items.Add(deviceInfo);
            Items.Add(configuration);
        }

        /// <summary>
        /// "Frame mode": the API's frame modes, the current one checked.
        /// </summary>
        public void addMenuItemFrameModes()
        {
            var frameModes = new MenuItem() { Header = "Frame mode" };
            foreach (FrameMode frameMode in Enum.GetValues(typeof(FrameMode)))
            {
                var item = new MenuItem() { Header = frameMode.ToString(), IsCheckable = true, Tag = frameMode };
                item.Click += (sender, e) =>
                {
                    Status status = lorvedorTofApi_.setFrameMode(frameMode);
                    if (status != Status.OK)
                        MessageBox.Show("Cannot change the frame mode: " + status, "Frame mode", MessageBoxButton.OK, MessageBoxImage.Error);
                };
                frameModes.Items.Add(item);
            }
            frameModes.SubmenuOpened += (sender, e) =>
            {
                lorvedorTofApi_.getFrameMode(out FrameMode current);
                foreach (MenuItem item in frameModes.Items)
                    item.IsChecked = (FrameMode)item.Tag == current;
            };
            Items.Add(frameModes);
        }

        public void add(MenuItem item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// Shows the program mode while it is not normal; clicking it leaves the mode.
        /// </summary>
        public void addMenuItemProgramModeIndicator()
        {
            var indicator = new MenuItem() { FontWeight = FontWeights.Bold, ToolTip = "Click to leave this mode" };
            indicator.Click += (sender, e) => programMode = ProgramMode.normal;
            onProgramMode_.Add(() =>
            {
                indicator.Header = "Mode: " + programMode;
                indicator.Visibility = programMode == ProgramMode.normal ? Visibility.Collapsed : Visibility.Visible;
            });
            Items.Add(indicator);
        }

        private MenuItem newToolItem(Type type, string displayName)
        {
            var item = new MenuItem() { Header = displayName };
            item.Click += (sender, e) => moduleHost_.openPlugin(type, lorvedorTofApi_, new Dictionary<string, object>());
            return item;
        }

        private void masterSettingChanged(string key, object value)
        {
            if (key == nameof(MasterSettings.ProgramMode))
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    foreach (Action update in onProgramMode_)
                        update();
                }));
            }
        }
    }
}
