using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using LorvedorTofApiExt;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// A tool window. Its place, size, state and title follow its settings (the DataContext:
    /// posX, posY, width, height, windowState, WindowTitle), unless its XAML sets them itself. On
    /// closing it saves its settings to AppData as "&lt;TypeName&gt;.settings" and tells the host.
    /// </summary>
    public class Plugin : Window
    {
        private static readonly object typesLock_ = new object();
        private static Dictionary<string, Type> pluginTypes_;

        protected readonly LorvedorTofApi lorvedorTofApi_;
        protected readonly IPluginHost pluginHost_;

        protected Plugin(LorvedorTofApi lorvedorTofApi, IPluginHost pluginHost)
        {
            lorvedorTofApi_ = lorvedorTofApi;
            pluginHost_ = pluginHost;
            bind(LeftProperty, "posX");
            bind(TopProperty, "posY");
            bind(WidthProperty, "width");
            bind(HeightProperty, "height");
            bind(WindowStateProperty, "windowState");
            SetBinding(TitleProperty, new Binding("WindowTitle") { Mode = BindingMode.OneWay });
            Loaded += (sender, e) => plugin_Loaded(sender, e);
            Closing += onClosing;
        }

        public PluginSettings pluginSettings { get; protected set; }

        protected MasterSettings masterSettings => pluginHost_.masterSettings;

        /// <summary>
        /// True for a tool of which one window is enough: the host brings it to front instead of
        /// opening another.
        /// </summary>
        public virtual bool bringToFrontInsteadOfNewInstance => false;

        protected virtual void plugin_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void plugin_Closing(object sender, CancelEventArgs e)
        {
        }

        public virtual bool hasError(out List<string> errors)
        {
            if (pluginSettings == null)
            {
                errors = new List<string>();
                return false;
            }
            return pluginSettings.hasError(out errors);
        }

        public bool hasError(string key, out string error)
        {
            return pluginSettings.hasError(key, out error);
        }

        private void bind(DependencyProperty property, string path)
        {
            SetBinding(property, new Binding(path) { Mode = BindingMode.TwoWay });
        }

        private void onClosing(object sender, CancelEventArgs e)
        {
            plugin_Closing(sender, e);
            if (e.Cancel)
                return;
            pluginSettings?.saveToAppData(GetType().Name + ".settings");
            pluginHost_.plugin_Closing(this);
        }

        #region Plugin types

        /// <summary>
        /// Loads the assemblies in the program folder, so the tool windows they hold can be found by
        /// name.
        /// </summary>
        public static void init()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    // not a .NET assembly
                }
            }
            lock (typesLock_)
            {
                pluginTypes_ = null;
            }
        }

        /// <summary>
        /// The tool windows of the program folder's assemblies (the host included), by class name.
        /// A type that cannot be loaded raises ReflectionTypeLoadException.
        /// </summary>
        private static Dictionary<string, Type> pluginTypes()
        {
            lock (typesLock_)
            {
                if (pluginTypes_ == null)
                {
                    string folder = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                    var types = new Dictionary<string, Type>();
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location)
                            || !Path.GetFullPath(assembly.Location).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                            continue;
                        foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Plugin)) && !t.IsAbstract))
                            types[type.Name] = type;
                    }
                    pluginTypes_ = types;
                }
                return pluginTypes_;
            }
        }

        internal static IEnumerable<Type> allPluginTypes => pluginTypes().Values.OrderBy(t => t.Name);

        /// <summary>
        /// The tool window class of that name, e.g. "Visualizer"; null when it is not there.
        /// </summary>
        public static Type getPluginType(string name)
        {
            return name != null && pluginTypes().TryGetValue(name, out Type type) ? type : null;
        }

        /// <summary>
        /// One line per tool window for the About box: its name, assembly and version.
        /// </summary>
        public static IEnumerable<string> getPluginsAbout()
        {
            return allPluginTypes.Select(t => getDisplayName(t.Name) + " (" + SysafenExtensions.Utils.getNameAndVersion(t) + ")").ToList();
        }

        /// <summary>
        /// The class name split into words, e.g. "Evk7512xConfiguration" gives "Evk7512x
        /// Configuration"; works for absent tools too.
        /// </summary>
        public static string getDisplayName(string pluginTypeName)
        {
            return Regex.Replace(pluginTypeName ?? "", "(?<=[a-z0-9])(?=[A-Z])", " ");
        }

        #endregion
    }
}
