/*
 * Hosts a WPF main window that merges settings from several sources, creates the device API object
 * and opens plugin windows that share it. The constructor either merges the settings files or,
 * when any batch-worker argument is present, skips them and plans a single BatchWorker plugin. It
 * then builds the API and hooks its events. The Loaded handler builds the menu, starts the
 * ping/log thread, opens the planned plugins and may connect. Button handlers mostly hand device
 * writes to pool threads and return cursor changes through the Dispatcher. Closing saves settings,
 * closes plugins and joins the ping thread before disconnecting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LorvedorTofApiExt;
using SysafenExtensions;
using C = LorvedorTofApiExt.C;
using Lorvedor.Settings;
using Lorvedor.PluginFramework.Modules;
using Lorvedor.PluginFramework;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.PluginHosts.Enums;

namespace Lorvedor.PluginHosts
{
  /// <summary>
  /// Main window hosting the plugins.
  /// Loads the settings from the program folder, the AppData folder, the command line or a stream file given as argument.
  /// </summary>
  public partial class CyveTro : Window, Lorvedor.PluginFramework.IPluginHost, Lorvedor.PluginFramework.IModuleHost
  {
    /// <summary>
    /// Set in the constructor when the program folder file yielded at least one key; only reported
    /// in the About box.
    /// </summary>
    private bool loadedSettingsFromProgramFolder_ = false;
    /// <summary>
    /// Also decides in cyveTro_Loaded whether the About box opens at startup: false means no
    /// AppData settings were found.
    /// </summary>
    private bool loadedSettingsFromAppData_ = false;
    private bool loadedSettingsFromCmdLine_ = false;
    private CyveTroSettings settings_;
    /// <summary>
    /// Open plugin windows; additions and removals lock this list and keep it matched with
    /// settings_.PluginsSettings.
    /// </summary>
    private readonly List<Plugin> plugins_ = new List<Plugin>();
    private Lorvedor.PluginFramework.Modules.PluginMenu menu_;
    private readonly LorvedorTofApiExt.LorvedorTofApi lorvedorTofApi_;
    /// <summary>
    /// Collects the API's info messages and the host's own status lines; the ping/log thread copies
    /// its text into settings_.LogText when it has changed.
    /// </summary>
    private readonly SysafenExtensions.LogLinesHolder logLinesHolder_ = new SysafenExtensions.LogLinesHolder(200);
    /// <summary>
    /// Plugin descriptions chosen in the constructor and opened by cyveTro_Loaded; each dictionary
    /// needs a PluginType key.
    /// </summary>
    private List<Dictionary<string, object> > dicsPlugins_;
    /// <summary>
    /// Used when the settings hold no PluginsSettings and when defaults are restored without a
    /// defaults file: a single Visualizer.
    /// </summary>
    private static readonly List<Dictionary<string, object>> defaultPlugins = new List<Dictionary<string, object> >() {
      new Dictionary<string, object>() { {"PluginType", "Visualizer"} },
    };
    /// <summary>
    /// Ascending speed steps walked by the Faster and Slower buttons; a speed is only stepped when
    /// its rounded magnitude equals one of these entries exactly.
    /// </summary>
    private static readonly float[] autoPlayBackSpeeds_ = new float[] { 0.01f, 0.02f, 0.04f, 0.08f, 0.1f, 0.2f, 0.4f, 0.8f, 1f, 1.1f, 1.2f, 1.4f, 1.8f, 2f, 4f, 8f, 10f, 20f, 40f, 80f, 100f };
    /// <summary>
    /// Created lazily by showDeviceInfo and recreated whenever reusing it throws.
    /// </summary>
    private DeviceInfoWindow deviceInfoWindow_;
    /// <summary>
    /// Runs pingerLogRunFunction until closing_ is set; Closing joins it.
    /// </summary>
    private Thread pingerLogThread_;
    /// <summary>
    /// True when any BatchWorker argument was given; such an instance reads no settings files,
    /// opens only the BatchWorker plugin, skips the startup connect and closes when its last plugin
    /// closes.
    /// </summary>
    private bool productionInstance_ = false;
    /// <summary>
    /// Set at the start of Closing; it ends the ping/log loop and keeps plugin_Closing from closing
    /// the main window a second time.
    /// </summary>
    private bool closing_ = false;

    public MasterSettings masterSettings { get { return settings_; } }
    /// <summary>
    /// Assigned once in the constructor from the host and API settings under the name CyveTroMain;
    /// it stays null if the constructor fails before that point.
    /// </summary>
    public PluginSettings pluginSettings { get; }

    #region Methods

    /// <summary>
    /// Constructor; loads the settings and creates the API instance
    /// </summary>
    public CyveTro()
    {
      // Any exception from here on is reported by the outer catch, and every field not yet
      // assigned stays unset, lorvedorTofApi_ included.
      try
      {
        InitializeComponent();

        // Called before any plugin type lookup, here or in the Loaded handler.
        Plugin.init();

        // Both combo boxes are emptied and then list every name of the frame mode and queue mode
        // enums, in declaration order.
        comboFrameMode.Items.Clear();
        foreach (string name in Enum.GetNames(typeof(LorvedorTofApiExt.C.FrameMode)))
        {
          comboFrameMode.Items.Add(name);
        }

        comboFrameQueueMode.Items.Clear();
        foreach (string name in Enum.GetNames(typeof(LorvedorTofApiExt.C.QueueMode)))
        {
          comboFrameQueueMode.Items.Add(name);
        }

        var dic = new Dictionary<string, object>();
        // Skip(1) drops the executable path that GetCommandLineArgs returns first.
        var cmdLineArgs = Environment.GetCommandLineArgs().Skip(1).ToList();
        // Under a debugger, a non-empty ArgsOverride list replaces the real arguments entirely.
        if (Debugger.IsAttached && ArgsOverride.argsOverride.Count > 0)
        {
          cmdLineArgs = ArgsOverride.argsOverride;
        }

        // Each batch value comes from the first argument matching its case-insensitive prefix; a
        // null result counts as absent.
        string batchWorkStation = cmdLineArgs.getFirstMatch("(?i)^BatchWorkerStation=");
        string batchWorkJob = cmdLineArgs.getFirstMatch("(?i)^BatchWorkerJob=");
        string batchWorkInputDir = cmdLineArgs.getFirstMatch("(?i)^BatchWorkerInputDir=");
        // One of the three arguments is enough to make this a production instance; dic then stays
        // empty, so every setting below takes its default.
        productionInstance_ = !(batchWorkStation == null && batchWorkJob == null && batchWorkInputDir == null);
        if (!productionInstance_)
        {
          // The settings merge in this order, and later sources overwrite earlier keys: the defaults
          // file in the program folder (the exe's name with .settings), then AppData, then the
          // -settings file, then a stream file given as argument.
          dic = Settings.Settings.load(Os.getFolderAndFilename(Assembly.GetAssembly(GetType())).Replace(".exe", "") + ".settings");
          // An empty result is taken as nothing loaded from that source.
          loadedSettingsFromProgramFolder_ = dic.Count > 0;
          // Same file name that saveSettings passes to saveToAppData, so the last session's state
          // overrides the program folder values.
          string appDataPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro"), "CyveTro.settings");
          var dicAppData = Settings.Settings.load(appDataPath);
          loadedSettingsFromAppData_ = dicAppData.Count > 0;
          dic.addOrReplace(dicAppData);
          // override some settings from command line
          string cmdLineSettingsFile = cmdLineArgs.getFirstMatch("(?i)^-settings=");
          if (cmdLineSettingsFile != null)
          {
            var dicFromCmdLine = Settings.Settings.load(cmdLineSettingsFile);
            loadedSettingsFromCmdLine_ = dicFromCmdLine.Count > 0;
            // A named file that yields nothing is only warned about; startup continues with the
            // settings merged so far.
            if (!loadedSettingsFromCmdLine_)
            {
              MessageBox.Show("The settings file" + Utils.nl + cmdLineSettingsFile + Utils.nl + "cannot be loaded", "Invalid command line parameter", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
              dic.addOrReplace(dicFromCmdLine);
            }
          }
          // A .bltstream argument replaces the whole LorvedorTofApiSettings entry, dropping any
          // device settings from the files above, and forces a connect at startup to play that
          // file.
          var bltstreamFilename = cmdLineArgs.getFirstMatch(@"(?i)\.bltstream$", false);
          if (bltstreamFilename != null)
          {
            var dicBltstream = new Dictionary<string, object>();
            dicBltstream["ConfigInterfaceType"] = "Bltstream";
            dicBltstream["ConfigBltstreamFilename"] = bltstreamFilename;
            dic["LorvedorTofApiSettings"] = dicBltstream;
            dic["ConnectAtStartup"] = true;
          }
        }


        settings_ = new CyveTroSettings();
        this.DataContext = settings_;
        settings_.init(dic);
        // The local handler is hooked only after init, so changes raised while loading do not
        // reach it.
        settings_.hookSettingChanged(localSettingChangedHandler);


        // Falls back to an empty dictionary, so the API starts from its own defaults in production
        // mode or when no file held API settings.
        var dicLorvedorTofApi = Settings.Settings.tryGetSetting<Dictionary<string, object>>("LorvedorTofApiSettings", dic, new Dictionary<string, object>());
        // With a debugger attached the construction is not wrapped, so a failure reaches the outer
        // catch instead of the message and Close below; either way lorvedorTofApi_ stays null and
        // cyveTro_Loaded closes the window.
        if (Debugger.IsAttached)
        {
          lorvedorTofApi_ = new LorvedorTofApiExt.LorvedorTofApiExt(dicLorvedorTofApi);
        }
        else
        {
          try
          {
            lorvedorTofApi_ = new LorvedorTofApiExt.LorvedorTofApiExt(dicLorvedorTofApi);
          }
          catch (Exception ex)
          {
            MessageBox.Show("Cannot load LorvedorTofApi! " + (Environment.Is64BitProcess ? "x64" : "x86") + Utils.nlnl + ex.Message + Utils.nlnl + ex.StackTrace);
            // After Close() the field stays null. cyveTro_Loaded checks for this and closes
            // again.
            Close();
            return;
          }
        }
        // The interface list is filled before the API settings are bound, so the bound choice
        // finds its entry.
        List<int> supportedInterfaceTypes;
        if (lorvedorTofApi_.getVersion(out string versionStr, out string timestampStr, out supportedInterfaceTypes) == C.Status.OK)
        {
          foreach (int interfaceType in supportedInterfaceTypes)
          {
            // Each supported numeric code is cast to the interface enum and listed under the API's
            // name for it.
            cbInterfaceType.Items.Add(LorvedorTofApiExt.LorvedorTofApiExt.getName((LorvedorTofApiExt.C.InterfaceType)interfaceType));
          }
        }

        // pluginSettings combines the host settings with the API settings and is built only after
        // both are in place.
        settings_.LorvedorTofApiSettings = lorvedorTofApi_.settings;
        pluginSettings = new PluginSettings(settings_, lorvedorTofApi_.settings, "CyveTroMain");


        if (productionInstance_)
        {
          // A production instance opens exactly one BatchWorker plugin whose dictionary holds only
          // the batch values actually given.
          dicsPlugins_ = new List<Dictionary<string, object> >() {
            new Dictionary<string, object>()
          };
          dicsPlugins_[0].Add("PluginType", "BatchWorker");
          if (batchWorkStation != null)
          {
            dicsPlugins_[0].Add("Station", batchWorkStation);
          }
          if (batchWorkJob != null)
          {
            dicsPlugins_[0].Add("Job", batchWorkJob);
          }
          if (batchWorkInputDir != null)
          {
            dicsPlugins_[0].Add("InputDirectory", batchWorkInputDir);
          }
        }
        else
        {
          // Otherwise the merged PluginsSettings list decides which plugins open, with a single
          // Visualizer as the default.
          dicsPlugins_ = Settings.Settings.tryGetSetting<List<Dictionary<string, object>>>("PluginsSettings", dic, defaultPlugins);
        }
        // The hooks are attached last, so info events and API setting changes raised during
        // construction are not handled here.
        lorvedorTofApi_.infoEvent += infoEventReceiver;
        lorvedorTofApi_.hookSettingChanged(lorvedorTofApiSettingChangedHandler);
      }
      catch (Exception ex)
      {
        // Reports the failure without rethrowing; the window still loads, and cyveTro_Loaded
        // closes it if the API is missing.
        MessageBox.Show("CyveTro constructor " + (Environment.Is64BitProcess ? "x64:" : "x86:") + Utils.nlnl + ex.Message + Utils.nlnl + ex.InnerException?.Message + Utils.nlnl + ex.StackTrace);
      }
    }

    private void cyveTro_Loaded(object sender, RoutedEventArgs e)
    {
      // A failed constructor leaves the API null; closing here ends the window before any menu or
      // thread is created.
      if (lorvedorTofApi_ == null)
      {
        Close();
        return;
      }

      try
      {
        // The menu is built from the API and this host, filled in this order and then added to the
        // root grid.
        menu_ = new PluginMenu(lorvedorTofApi_, this);
        menu_.addMenuItemTools();
        menu_.addConfiguration();
        menu_.add(getMenuItemSettings());
        menu_.add((MenuItem)FindResource("itemHelp"));
        menu_.addMenuItemProgramModeIndicator();
        gridAll.Children.Add(menu_);

        // Started before plugins open and before connecting, so ping and log display run for the
        // whole session until closing_ is set.
        pingerLogThread_ = new Thread(pingerLogRunFunction);
        pingerLogThread_.Name = "PingerLog";
        pingerLogThread_.Start();

        // openPlugins runs on a pool thread but only queues each plugin's creation to the
        // Dispatcher, so the windows are built on the UI thread after Loaded returns.
        ThreadPool.QueueUserWorkItem(_ => { openPlugins(dicsPlugins_); });

        // The flag is cleared before connecting so it does not stay true; Closing writes the real
        // running state back before saving. Connect errors are swallowed.
        if (settings_.connectAtStartup == true && !productionInstance_)
        {
          settings_.connectAtStartup = false;
          ThreadPool.QueueUserWorkItem(_ =>
          {
            try
            {
              lorvedorTofApi_.connect();
            }
            catch { }
          });
        }
      }
      catch (ReflectionTypeLoadException ex)
      {
        try
        {
          // Each loader exception is shown in its own message box; a failure while showing them is
          // reported once.
          foreach (var loaderEx in ex.LoaderExceptions)
          {
            MessageBox.Show(loaderEx.Message, "Reflection type load exception");
          }
        }
        catch (Exception ex2)
        {
          MessageBox.Show(ex2.Message + Utils.nlnl + ex2.InnerException?.Message + Utils.nlnl + ex2.StackTrace, "Reflection type load exception in exception handler");
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("CyveTro loaded:" + Utils.nlnl + ex.Message + Utils.nlnl + ex.InnerException?.Message + Utils.nlnl + ex.StackTrace);
      }

      // Shown on a first run, when no AppData settings existed, and never in a production
      // instance.
      if (loadedSettingsFromAppData_ == false && productionInstance_ == false)
      {
        // About
        itemShowAbout_Click(null, null);
      }
    }

    private void cyveTro_Closing(object sender, CancelEventArgs e)
    {
      if (lorvedorTofApi_ != null)
      {
        // Records whether the API was running as connectAtStartup before saving, so the next
        // normal start reconnects exactly when this session ended connected.
        this.settings_.connectAtStartup = lorvedorTofApi_.isRunning;
        saveSettings();
      }
      // Set before plugins close, so plugin_Closing does not close this window again, and before
      // the join, so the ping/log loop can exit; the join may wait a 500 ms sleep plus a ping.
      closing_ = true;
      closePlugins();
      deviceInfoWindow_?.Close();
      pingerLogThread_?.Join();
      if (lorvedorTofApi_ != null)
      {
        // The info handler is removed before disconnecting, so messages raised by the disconnect
        // are not logged; a disconnect failure is only reported.
        lorvedorTofApi_.infoEvent -= infoEventReceiver;
        try
        {
          lorvedorTofApi_.disconnect();
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, "Error disconnecting", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    private void localSettingChangedHandler(string key, object value)
    {
      if (key == "ProgramMode")
      {
        // The value is unboxed to ProgramMode, so this setting must carry that enum type; every
        // mode except configModule collapses both config sections.
        var programMode = (ProgramMode)value;
        if (programMode != ProgramMode.configModule)
        {
          // fold back
          settings_.configSettingsExpanded = false;
          settings_.configAdvancedExpanded = false;
        }
      }
    }

    private void lorvedorTofApiSettingChangedHandler(string key, object value)
    {
      if (key == "DeviceType")
      {
        // Only for these two device types, the register update runs on a pool thread, so the
        // setting change returns at once.
        if (lorvedorTofApi_.settings.DeviceType == DeviceTypeStruct.Evk7512x || lorvedorTofApi_.settings.DeviceType == DeviceTypeStruct.Evk7512xTofCcBa)
        {
          // these device types need the status register cleared
          ThreadPool.QueueUserWorkItem(_ =>
          {
            try
            {
              // Read-modify-write: Mode0 is read, bit 6 (value 64) is ORed in and the value is
              // written back with the other bits as read. The result is logged in the info-event
              // time format with a blank status column.
              var reg = lorvedorTofApi_.readRegister("Mode0");
              reg.rawValue |= (ulong)(1 << 6);
              reg.write();
              logLinesHolder_.addLine(DateTime.Now.ToString("HH:mm:ss.f") + " ".PadRight(17) + "Cleared status register");
            }
            catch
            {
              logLinesHolder_.addLine(DateTime.Now.ToString("HH:mm:ss.f") + " ".PadRight(17) + "Failed to clear status register");
            }
          });
        }
      }
      else if (key == "ConfigVerbosity")
      {
        // Unboxing requires a boxed byte; any other type throws InvalidCastException. When the API
        // is not running only the setting changes, and a failed write is ignored.
        var verbosity = (byte)value;
        if (lorvedorTofApi_.isRunning == true)
        {
          try
          {
            lorvedorTofApi_.writeRegister("InfoEventVerbosity", verbosity);
          }
          catch { }
        }
      }
    }


    public void hookSettingChanged(SettingChangedDelegate settingChanged)
    {
      // Forwards to settings_, so subscribers see the same host changes as
      // localSettingChangedHandler.
      settings_.hookSettingChanged(settingChanged);
    }

    public void unhookSettingChanged(SettingChangedDelegate settingChanged)
    {
      settings_.unhookSettingChanged(settingChanged);
    }

    public void saveSettings()
    {
      // Writes the host settings to the AppData file that the constructor merges second.
      settings_.saveToAppData("CyveTro.settings");
    }

    /// <summary>
    /// Defined by interface, not in use
    /// </summary>
    public void closeModule(Lorvedor.PluginFramework.Module module)
    {
    }

    /// <summary>
    /// Defined by interface, not in use
    /// </summary>
    public void cloneModule(Lorvedor.PluginFramework.Module module)
    {
    }

    /// <summary>
    /// Returns the settings of this host
    /// </summary>
    public MasterSettings getSettings()
    {
      return settings_;
    }

    public bool hasError(out List<string> errors, bool includePlugins)
    {
      // errors is created by the host settings check; API errors and, when requested, plugin
      // errors are appended. |= keeps the result true once any part reports an error, while every
      // part is still checked.
      bool error = settings_.hasError(out errors);
      error |= lorvedorTofApi_.settings.hasError(out List<string> errsLorvedorTofApi);
      errors.AddRange(errsLorvedorTofApi);
      if (includePlugins)
      {
        // The lock keeps the list from changing while plugins open or close.
        lock (plugins_)
        {
          foreach (var plugin in plugins_)
          {
            error |= plugin.hasError(out List<string> errMod);
            errors.AddRange(errMod);
          }
        }
      }
      return error;
    }

    public void setSettings(Dictionary<string, object> dic, bool deleteSettingsInAppData)
    {
      // Disconnecting comes first; if it throws, nothing else changes and the method returns.
      try
      {
        lorvedorTofApi_.disconnect();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Failed to disconnect, aborting settings operation:" + Utils.nl + ex.Message, "Error disconnecting", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }


      closePlugins();

      if (deleteSettingsInAppData)
      {
        // here we can simply delete all settings AppData files
        var files = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro"), "*.settings");
        // Every .settings file in the CyveTro AppData folder is deleted, plugin files included;
        // Directory.GetFiles throws when that folder does not exist.
        foreach (var file in files)
        {
          File.Delete(file);
        }
      }

      // Host settings are applied before the plugins open and the API settings after, so the
      // connectAtStartup read below comes from dic.
      settings_.set(dic);

      // The dictionary must contain PluginsSettings and LorvedorTofApiSettings. A missing key
      // throws here.
      var dicsPlugins = (List<Dictionary<string, object>>)dic["PluginsSettings"];
      // Runs on the calling thread, but each plugin is still created later through the Dispatcher.
      openPlugins(dicsPlugins);

      var dicLorvedorTofApi = (Dictionary<string, object>)dic["LorvedorTofApiSettings"];
      lorvedorTofApi_.settings.set(dicLorvedorTofApi);
      // Cleared before connecting, the same pattern as at startup; connect failures are ignored.
      if (settings_.connectAtStartup == true)
      {
        settings_.connectAtStartup = false;
        ThreadPool.QueueUserWorkItem(_ =>
        {
          try
          {
            lorvedorTofApi_.connect();
          }
          catch { }
        });
      }
    }

    private void openPlugins(List<Dictionary<string, object>> dicList)
    {
      // A dictionary without PluginType throws KeyNotFoundException and stops the remaining
      // entries; an unknown name only shows a warning and the loop continues.
      foreach (var dicPlugin in dicList)
      {
        string pluginName = (string)dicPlugin["PluginType"];
        var pluginType = Lorvedor.PluginFramework.Plugin.getPluginType(pluginName);
        if (pluginType != null)
        {
          // BeginInvoke moves creation onto the UI thread whichever thread calls this; pluginType
          // and dicPlugin are loop locals, so each queued call keeps its own values.
          this.Dispatcher.BeginInvoke((Action)(() =>
          {
            openPlugin(pluginType, lorvedorTofApi_, dicPlugin);
          }));
        }
        else
        {
          MessageBox.Show("The tool window is unknown: " + Utils.nl + pluginName, "Invalid Parameter", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }
    }
    /// <summary>
    /// Returns the new or reused plugin window, or null when the type is null or construction
    /// fails.
    /// </summary>
    public object openPlugin(Type type, object lorvedorTofApi, Dictionary<string, object> dicParent)
    {
      try
      {
        if (type == null)
        {
          MessageBox.Show("The requested plugin is not included in this release", "Plugin not found", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
          return null;
        }
        // findPlugin matches by simple type name and returns the last open instance. Example: with
        // a Visualizer open whose bringToFrontInsteadOfNewInstance is true, no new one is made and
        // that one is brought forward.
        var plugin = findPlugin(type.Name, out int count);
        if (plugin == null || plugin.bringToFrontInsteadOfNewInstance == false)
        {
          try
          {
            // The plugin type needs a constructor taking the API object, this host and its
            // settings dictionary; Activator wraps an exception thrown inside it in
            // TargetInvocationException.
            plugin = (Plugin)Activator.CreateInstance(type, lorvedorTofApi, this, dicParent);
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message + Utils.nlnl + ex.StackTrace, "Error opening plugin", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            // After a failed construction, the plugin's own AppData settings file, named after the
            // type, is deleted before null is returned.
            string appDataPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro"), type.Name + ".settings");
            File.Delete(appDataPath);
            return null;
          }
          // The window and its settings are added together under the lock; plugin_Closing removes
          // both.
          lock(plugins_)
          {
            plugins_.Add(plugin);
            settings_.PluginsSettings.Add(plugin.pluginSettings);
          }
        }
        if (plugin == null)
        {
          MessageBox.Show("unreachable: plugin is null in openPlugin");
          return null;
        }
        // A minimized instance is restored before Show and Activate bring it forward.
        if (plugin.WindowState == WindowState.Minimized)
        {
          plugin.WindowState = WindowState.Normal;
        }
        try
        {
          plugin.Show();
          plugin.Activate();
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message + Utils.nlnl + ex.StackTrace, "Error opening plugin", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return plugin;
      }
      catch (Exception ex)
      {
        MessageBox.Show("openPlugin:" + Utils.nlnl + ex.Message + Utils.nlnl + ex.InnerException?.Message + Utils.nlnl + ex.StackTrace);
        return null;
      }
    }

    private void closePlugins()
    {
      Plugin[] plugins;
      lock (plugins_)
      {
        // A snapshot is closed rather than the list itself, because removals during closing would
        // change plugins_ while it is enumerated; a failing Close is reported and the rest still
        // close.
        plugins = plugins_.ToArray();
      }
      foreach (var plugin in plugins)
      {
        try
        {
          plugin.Close();
        }
        catch (Exception ex)
        {
          MessageBox.Show("Could not close window" + Utils.nlnl + ex.Message);
        }
      }
    }

    public void plugin_Closing(Plugin plugin)
    {
      lock(plugins_)
      {
        // Removes the same pair that openPlugin added.
        settings_.PluginsSettings.Remove(plugin.pluginSettings);
        plugins_.Remove(plugin);
      }
      // A production instance ends when its last plugin closes, except while the main window is
      // already closing.
      if (productionInstance_ == true && closing_ == false)
      {
        if (plugins_.Count == 0)
        {
          try
          {
            Close();
          }
          catch (Exception) { }
        }
      }
    }

    public void infoEventReceiver(C.Status status, string msg)
    {
      // Log line format: the time as HH:mm:ss.f, the status name padded to 17 characters, then the
      // message.
      logLinesHolder_.addLine(DateTime.Now.ToString("HH:mm:ss.f") + " " + status.ToString().PadRight(17) + " " + msg);
    }

    #endregion

    #region Event handlers

    private void bttnStreamControlPlay_Click(object sender, RoutedEventArgs e)
    {
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          // Starts forward play only from pause (0) or reverse (negative), using the stored
          // pre-pause magnitude. Example: at -2 with 2 stored, Play writes 2; at 1 it does
          // nothing.
          if (lorvedorTofApi_.settings.LorvedorStreamAutoPlaybackSpeed <= 0f)
          {
            lorvedorTofApi_.writeRegister("LorvedorStreamAutoPlaybackSpeed", lorvedorTofApi_.settings.lorvedorStreamAutoPlaybackSpeedBeforePause);
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show("Error getting playback speed: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }
      });
    }

    private void bttnStreamControlPlayRev_Click(object sender, RoutedEventArgs e)
    {
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          // Mirror of Play: from pause or forward play it writes the negated stored magnitude, so
          // 0.8 stored gives -0.8.
          if (lorvedorTofApi_.settings.LorvedorStreamAutoPlaybackSpeed >= 0f)
          {
            lorvedorTofApi_.writeRegister("LorvedorStreamAutoPlaybackSpeed", -lorvedorTofApi_.settings.lorvedorStreamAutoPlaybackSpeedBeforePause);
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show("Error getting playback speed: " + ex, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }
      });
    }

    private void bttnStreamControlPause_Click(object sender, RoutedEventArgs e)
    {
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          // Speed 0 means paused. Play and Rev restore the speed from
          // lorvedorStreamAutoPlaybackSpeedBeforePause.
          lorvedorTofApi_.writeRegister("LorvedorStreamAutoPlaybackSpeed", 0);
        }
        catch (Exception ex)
        {
          MessageBox.Show("Error getting playback speed: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }
      });
    }

    private void bttnStreamControlPrevM_Click(object sender, RoutedEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == false)
      {
        MessageBox.Show("Not connected", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      // The wait cursor is set on the UI thread and cleared through the Dispatcher after the
      // write, whether or not the write succeeded.
      Mouse.OverrideCursor = Cursors.Wait;
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          // Jumps back by one percent of the total frame count, at least 5 frames: 2000 frames
          // gives -20, and 300 frames gives -5. Write failures are ignored.
          lorvedorTofApi_.writeRegister("LorvedorStreamPosIncrement", -(long)Math.Max(5, lorvedorTofApi_.settings.LorvedorStreamTotalFrameCount / 100));
        }
        catch { }
        this.Dispatcher.BeginInvoke((Action)(() =>
        {
          Mouse.OverrideCursor = null;
        }));
      });
    }

    private void bttnStreamControlPrev_Click(object sender, RoutedEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == false)
      {
        MessageBox.Show("Not connected", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          // Steps one frame back; errors are ignored, so nothing is shown when the write fails.
          lorvedorTofApi_.writeRegister("LorvedorStreamPosIncrement", (long)(-1));
        }
        catch { }
      });
    }

    private void bttnStreamControlNext_Click(object sender, RoutedEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == false)
      {
        MessageBox.Show("Not connected", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          lorvedorTofApi_.writeRegister("LorvedorStreamPosIncrement", (long)1);
        }
        catch { }
      });
    }

    private void bttnStreamControlNextM_Click(object sender, RoutedEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == false)
      {
        MessageBox.Show("Not connected", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      Mouse.OverrideCursor = Cursors.Wait;
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          // Same step size as the PrevM button, forward.
          lorvedorTofApi_.writeRegister("LorvedorStreamPosIncrement", Math.Max(5, lorvedorTofApi_.settings.LorvedorStreamTotalFrameCount / 100));
        }
        catch { }
        this.Dispatcher.BeginInvoke((Action)(() =>
        {
          Mouse.OverrideCursor = null;
        }));
      });
    }

    private void bttnStreamControlSlower_Click(object sender, RoutedEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == false)
      {
        MessageBox.Show("Not connected", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          // The rounded magnitude is looked up in the speed table; at 0 (paused) the stored
          // pre-pause speed is used instead. Example: at -0.8, index 7, the handler writes -0.4
          // and stores 0.4.
          float currentSpeed = lorvedorTofApi_.settings.LorvedorStreamAutoPlaybackSpeed;
          float currentAbsSpeed = (float)Math.Round(Math.Abs(currentSpeed), 2);
          if (currentAbsSpeed == 0f)
          {
            currentAbsSpeed = lorvedorTofApi_.settings.lorvedorStreamAutoPlaybackSpeedBeforePause;
          }
          int currentIdx = Array.IndexOf(autoPlayBackSpeeds_, Math.Abs(currentAbsSpeed));
          // Index 0 (0.01) has no slower step, and -1 (not in the table) is skipped, so nothing
          // changes then. While paused neither write happens; only the stored speed drops, and the
          // next Play uses it.
          if (currentIdx > 0 && currentIdx < autoPlayBackSpeeds_.Length)
          {
            if (currentSpeed > 0f)
            {
              lorvedorTofApi_.writeRegister("LorvedorStreamAutoPlaybackSpeed", autoPlayBackSpeeds_[currentIdx - 1]);
            }
            else if (currentSpeed < 0f)
            {
              lorvedorTofApi_.writeRegister("LorvedorStreamAutoPlaybackSpeed", -autoPlayBackSpeeds_[currentIdx - 1]);
            }
            lorvedorTofApi_.settings.lorvedorStreamAutoPlaybackSpeedBeforePause = autoPlayBackSpeeds_[currentIdx - 1];
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show("Error getting/setting playback speed: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }
      });
    }

    private void bttnStreamControlFaster_Click(object sender, RoutedEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == false)
      {
        MessageBox.Show("Not connected", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          float currentSpeed = lorvedorTofApi_.settings.LorvedorStreamAutoPlaybackSpeed;
          float currentAbsSpeed = (float)Math.Round(Math.Abs(currentSpeed), 2);
          if (currentAbsSpeed == 0f)
          {
            currentAbsSpeed = lorvedorTofApi_.settings.lorvedorStreamAutoPlaybackSpeedBeforePause;
          }
          int currentIdx = Array.IndexOf(autoPlayBackSpeeds_, Math.Abs(currentAbsSpeed));
          // The last entry, 100 at index 20, has no faster step. Example: paused with 1 stored,
          // nothing is written and 1.1 is stored for the next Play or Rev.
          if (currentIdx >= 0 && currentIdx < autoPlayBackSpeeds_.Length - 1)
          {
            if (currentSpeed > 0f)
            {
              lorvedorTofApi_.writeRegister("LorvedorStreamAutoPlaybackSpeed", autoPlayBackSpeeds_[currentIdx + 1]);
            }
            else if (currentSpeed < 0f)
            {
              lorvedorTofApi_.writeRegister("LorvedorStreamAutoPlaybackSpeed", -autoPlayBackSpeeds_[currentIdx + 1]);
            }
            lorvedorTofApi_.settings.lorvedorStreamAutoPlaybackSpeedBeforePause = autoPlayBackSpeeds_[currentIdx + 1];
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show("Error getting playback speed: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }
      });
    }

    private void lbStreamSpeed_MouseWheel(object sender, MouseWheelEventArgs e)
    {
      // Wheel up steps faster and wheel down slower; a zero delta does nothing. Marking the event
      // handled keeps it from scrolling a parent.
      if (e.Delta > 0)
      {
        bttnStreamControlFaster_Click(null, null);
      }
      else if (e.Delta < 0)
      {
        bttnStreamControlSlower_Click(null, null);
      }
      e.Handled = true;
    }

    private void sliderStreamControl_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == true)
      {
        // The slider value is read here because WPF controls may only be read on their own thread;
        // the pool thread then writes it. Nothing happens when not connected.
        double pos = sliderStreamControl.Value;
        ThreadPool.QueueUserWorkItem(_ =>
        {
          try
          {
            lorvedorTofApi_.writeRegister("LorvedorStreamPos", pos);
          }
          catch { }
        });
      }
    }

    private void streamPosInput_Opened(object sender, RoutedEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == false)
      {
        MessageBox.Show("Not connected", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      Mouse.OverrideCursor = Cursors.Wait;
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          // Shows the position one-based, so device position 0 appears as 1; settings_ is written
          // from the pool thread.
          settings_.StreamPosInput = (lorvedorTofApi_.settings.LorvedorStreamPos + 1).ToString();
        }
        catch { }
        this.Dispatcher.BeginInvoke((Action)(() =>
        {
          Mouse.OverrideCursor = null;
        }));
      });
    }

    private void streamPosInput_KeyDown(object sender, KeyEventArgs e)
    {
      if (lorvedorTofApi_.isConnected == false)
      {
        MessageBox.Show("Not connected", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      if (e.Key == Key.Enter || e.Key == Key.Return)
      {
        bool ok = double.TryParse(settings_.StreamPosInput, out double pos);
        // When the text does not parse, nothing is queued and the cursor stays as it is.
        if (ok)
        {
          Mouse.OverrideCursor = Cursors.Wait;
          ThreadPool.QueueUserWorkItem(_ =>
          {
            // Converts back to a zero-based position and clamps below: entering 1 or 0 writes 0,
            // and entering 15 writes 14.
            pos = Math.Max(0, pos - 1);
            try
            {
              lorvedorTofApi_.writeRegister("LorvedorStreamPos", pos);
            }
            catch { }
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
              Mouse.OverrideCursor = null;
            }));
          });
        }
      }
    }


    private void pingerLogRunFunction()
    {
      // Messages and brushes are indexed by the numeric value of Os.PingResult, so both arrays
      // must follow that enum's order.
      string[] pingMessages = new string[] { "Ping: no reply", "Ping: ok", "Exception trying to ping", null, null, null };
      var pingMessageBrushes = new SolidColorBrush[] { Brushes.OrangeRed, Brushes.Green, Brushes.Red, Brushes.Transparent, null, null };
      Os.PingResult pingResult = Os.PingResult.none;
      settings_.PingMessage = pingMessages[(int)pingResult];
      settings_.PingMessageColor = pingMessageBrushes[(int)pingResult];
      // Starts true so the first UDP tick pings at once; it toggles only while the interface is
      // UDP, which gives about one ping per second.
      bool uiTick = true;
      try
      {
        while (!closing_)
        {
          // Each pass sleeps 500 ms, so closing_ is noticed within that time plus any ping in
          // progress.
          Thread.Sleep(500);
          // pinger
          if (lorvedorTofApi_.settings.configInterfaceType == C.InterfaceType.UdpDevice)
          {
            if (uiTick == true)
            {
              pingResult = Os.ping(settings_.LorvedorTofApiSettings.configDeviceIpAddr);
              settings_.PingMessage = pingMessages[(int)pingResult];
              settings_.PingMessageColor = pingMessageBrushes[(int)pingResult];
              // at the same time display the ping timestamp to compare it with the timestamp of the last log message
              settings_.LogTimeMessage = "Log " + DateTime.Now.ToString("HH:mm:ss");
            }
            // ping on every second tick
            uiTick = !uiTick;
          }
          
          // log
          if (masterSettings.programMode == ProgramMode.configModule && settings_.Pause == false && logLinesHolder_.changed == true)
          {
            // The log text is refreshed only in configModule mode, while not paused and after new
            // lines arrive; settings_ is written from this thread.
            settings_.LogText = logLinesHolder_.getText();
          }
        }
      }
      catch(Exception)
      {
        // Any exception ends the loop and the thread for the rest of the session, leaving this red
        // message.
        settings_.PingMessage = "Pinger/log exception";
        settings_.PingMessageColor = Brushes.Red;
      }
    }

    private void tbLog_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Keeps the newest log line visible after each refresh.
      scrollLog.ScrollToEnd();
    }

    public MenuItem getMenuItemSettings()
    {
      // Builds the Settings submenu with save, load and restore-defaults entries, each handled by
      // a lambda over this window's state.
      var itemSettingsPopup = WpfUtils.newMenuItem("Settings", 28, null, null);
      var itemSaveSettings = WpfUtils.newMenuItem("Save current settings...", 28, null, new RoutedEventHandler((object sender, RoutedEventArgs args) =>
      {
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
        {
          FileName = "CyveTro.settings",
          Filter = "Settings (*.settings)|*.settings"
        };
        if (saveFileDialog.ShowDialog() == true)
        {
          try
          {
            // While running, connectAtStartup is set true only for the save, so the file
            // reconnects when loaded, and is then reset to false.
            if (lorvedorTofApi_.isRunning == true)
            {
              settings_.connectAtStartup = true;
            }
            Settings.Settings.save(settings_.getPersistentDic(), saveFileDialog.FileName);
            settings_.connectAtStartup = false;
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
      }));
      itemSaveSettings.ToolTip = "Save current windows with their positions and content";
      itemSettingsPopup.Items.Add(itemSaveSettings);

      var itemLoadSettings = WpfUtils.newMenuItem("Load settings...", 28, null, new RoutedEventHandler((object sender, RoutedEventArgs args) =>
      {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog()
        {
          Filter = "Settings (*.settings)|*.settings",
          CheckFileExists = false,
          CheckPathExists = true,
          AddExtension = true,
        };
        if (openFileDialog.ShowDialog() == true)
        {
          // An empty result counts as a read error; otherwise setSettings replaces the current
          // state but keeps the AppData files.
          var dic = Settings.Settings.load(openFileDialog.FileName);
          if (dic.Count == 0)
          {
            MessageBox.Show("Error reading settings from " + Utils.nl + openFileDialog.FileName, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
          }
          else
          {
            setSettings(dic, false);
          }
        }
      }));
      itemLoadSettings.ToolTip = "Load previous saved windows with their positions and content";
      itemSettingsPopup.Items.Add(itemLoadSettings);


      var itemRestoreDefaults = WpfUtils.newMenuItem("Restore default settings...", 28, null, new RoutedEventHandler((object sender, RoutedEventArgs args) =>
      {
        if (MessageBox.Show("Are you sure you want to reset the CyveTro (and all its tools) to its default settings?", "Sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
          return;
        }

        // The defaults file is the program folder file the constructor reads first; when it has
        // keys, setSettings applies it and deletes the AppData files.
        string settingsFile = Os.getFolderAndFilename(Assembly.GetAssembly(GetType())).Replace(".exe", "") + ".settings";
        var dic = Settings.Settings.load(settingsFile);
        if (dic.Count > 0)
        {
          setSettings(dic, true);
        }
        else
        {
          // Without a defaults file the same steps run one by one: disconnect or abort, close
          // plugins, delete AppData files, reset both settings objects and open one Visualizer on
          // a pool thread.
          try
          {
            lorvedorTofApi_.disconnect();
          }
          catch (Exception ex)
          {
            MessageBox.Show("Failed to disconnect, aborting restore settings:" + Utils.nl + ex.Message, "Error disconnecting", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }
          closePlugins();
          // here we can simply delete all settings AppData files
          var files = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro"), "*.settings");
          foreach (var file in files)
          {
            File.Delete(file);
          }
          settings_.setDefaults();
          settings_.LorvedorTofApiSettings.setDefaults();
          ThreadPool.QueueUserWorkItem(_ => { openPlugins(defaultPlugins); });
          // Connects only if the reset host defaults set connectAtStartup; the flag is cleared
          // first, as elsewhere.
          if (settings_.connectAtStartup == true)
          {
            settings_.connectAtStartup = false;
            ThreadPool.QueueUserWorkItem(_ =>
            {
              try
              {
                lorvedorTofApi_.connect();
              }
              catch { }
            });
          }
        }
      }));
      itemRestoreDefaults.ToolTip = "Restore the default windows with their positions and content";
      itemSettingsPopup.Items.Add(itemRestoreDefaults);
      return itemSettingsPopup;
    }

    private void bttnConnect_Click(object sender, RoutedEventArgs e)
    {
      // Settings are saved on the UI thread before the toggle; isRunning is read on the pool
      // thread and chooses between disconnect and connect.
      saveSettings();

      ThreadPool.QueueUserWorkItem(_ =>
      {
        if (lorvedorTofApi_.isRunning == true)
        {
          try
          {
            lorvedorTofApi_.disconnect();
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message, "Error disconnecting", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
        else
        {
          try
          {
            lorvedorTofApi_.connect();
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message, "Error connecting", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
      });
    }

    private void bttnBltstreamFilename_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new Microsoft.Win32.OpenFileDialog()
      {
        Filter = "Lorvedor stream (*.bltstream)|*.bltstream",
        CheckFileExists = true,
      };

      string lastBltstreamFilename = settings_.LorvedorTofApiSettings.configBltstreamFilename;
      // The dialog starts in the folder before the last backslash of the previous stream file
      // name, but only when there is a backslash and that folder exists.
      if (lastBltstreamFilename?.Contains(@"\") == true && Directory.Exists(lastBltstreamFilename.Substring(0, lastBltstreamFilename.LastIndexOf(@"\"))))
      {
        dialog.InitialDirectory = lastBltstreamFilename.Substring(0, lastBltstreamFilename.LastIndexOf(@"\"));
      }

      if (dialog.ShowDialog() == true)
      {
        // Cancelling the dialog leaves the stored name unchanged.
        settings_.LorvedorTofApiSettings.configBltstreamFilename = dialog.FileName;
      }
    }

    private void dropDownOpened_FillPortNames(object sender, EventArgs e)
    {
      // sender must be a ComboBox; the list is rebuilt from the system's current serial port names
      // each time it opens.
      var comboBox = sender as ComboBox;
      comboBox.Items.Clear();
      foreach (var portName in System.IO.Ports.SerialPort.GetPortNames())
      {
        comboBox.Items.Add(portName);
      }
    }

    private void itemShowHelp_Click(object sender, RoutedEventArgs e)
    {
      MessageBox.Show(
        "" +
        "Use the 'Find available devices' button to list connected devices (refer your devices' manual whether it supports this)" + Utils.nl + Utils.nl +
        "Via the menu you can open these tools:" + Utils.nl + Utils.nl +
        "Visualizer:" + Utils.nl +
        "A tool to show the data stream, some statistics on the data stream and register access" + Utils.nl + Utils.nl +
        "Model3d:" + Utils.nl +
        "A tool to visualize the data stream three-dimensionally" + Utils.nl + Utils.nl +
        "Downloader:" + Utils.nl +
        "A tool mostly used for firmware updates. Calibration data can be transferred as well." + Utils.nl + Utils.nl +
        "There are predefined connection parameters already configured. Should the device be connected in a different way, " +
        "please refer to the documentation in the Northwind Sensors Inc support wiki." + Utils.nl,
        "CyveTro",
        MessageBoxButton.OK,
        MessageBoxImage.Question
      );
    }

    private void itemShowOnlineSupport_Click(object sender, RoutedEventArgs e)
    {
      System.Diagnostics.Process.Start("https://support.northwind.example/wiki/CyveTro");
    }

    private void itemShowHomepage_Click(object sender, RoutedEventArgs e)
    {
      System.Diagnostics.Process.Start("https://www.northwind.example");
    }


    private void itemShowAbout_Click(object sender, RoutedEventArgs e)
    {
      string about = "";
      about += "CyveTro:" + Utils.nl;
      // Collects version and build data for the host, its libraries and the API, then the plugin
      // list, which settings sources were found and the AppData folder.
      about += "   Build: v" + Assembly.GetExecutingAssembly().GetName().Version + Utils.nl;
      about += "   Build time: " + Utils.retrieveLinkerTimestamp(Assembly.GetAssembly(GetType())) + Utils.nl;
      about += "   Platform: " + (Environment.Is64BitProcess ? "x64" : "x86") + Utils.nl;
      about += Utils.nl;
      about += "Components:" + Utils.nl;
      about += "   " + Utils.getNameAndVersion(typeof(Utils)) + Utils.nl;
      about += "   " + Utils.getNameAndVersion(typeof(Lorvedor.PluginFramework.Plugin)) + Utils.nl;
      about += "   " + Utils.getNameAndVersion(typeof(Lorvedor.Settings.Settings)) + Utils.nl;
      about += Utils.nl;
      try
      {
        // The API part is wrapped, so an exception adds its message to the text instead of
        // stopping the About box.
        about += "LorvedorTofApi:" + Utils.nl;
        about += "   " + Utils.getNameAndVersion(typeof(LorvedorTofApiExt.LorvedorTofApiExt)) + Utils.nl;
        C.Status status;
        string lorvedorTofApiVersionStr, lorvedorTofApiBuild;
        List<int> supportedInterfaces;
        status = lorvedorTofApi_.getVersion(out lorvedorTofApiVersionStr, out lorvedorTofApiBuild, out supportedInterfaces);
        if (status != C.Status.OK)
        {
          about += "Could not retrieve lib version: " + status + Utils.nl;
        }
        else
        {
          about += "   Underlying LorvedorTofApi library:" + Utils.nl;
          about += "      Build: v" + lorvedorTofApiVersionStr + Utils.nl;
          about += "      Build time: " + lorvedorTofApiBuild + Utils.nl;


          if (supportedInterfaces.Count > 0)
          {
            List<string> supportedInterfaceNames = new List<string>();
            foreach (int supportedInterface in supportedInterfaces)
            {
              C.InterfaceType iface = (C.InterfaceType)supportedInterface;
              // Codes not defined in the interface enum appear as four hex digits; for example 42
              // becomes 0x002a.
              if (Enum.IsDefined(typeof(C.InterfaceType), (int)iface) == false)
              {
                supportedInterfaceNames.Add("0x" + ((int)iface).ToString("x4"));
              }
              else
              {
                supportedInterfaceNames.Add(LorvedorTofApiExt.LorvedorTofApiExt.getName(iface));
              }
            }
            about += "      Supported interfaces:" + Utils.nl;
            foreach (string supportedInterface in supportedInterfaceNames)
            {
              about += "         " + supportedInterface + Utils.nl;
            }
          }
        }
      }
      catch (Exception ex)
      {
        about += Utils.nl + ex.Message + Utils.nl;
      }
      about += Utils.nl;
      about += "Plugins:" + Utils.nl;
      foreach (string name in Plugin.getPluginsAbout())
      {
        about += "   " + name + Utils.nl;
      }
      about += Utils.nl;
      // These flags come from the constructor; all three stay false in a production instance.
      about += "Settings found in program folder: " + loadedSettingsFromProgramFolder_ + Utils.nl;
      about += "Settings found in AppData: " + loadedSettingsFromAppData_ + Utils.nl;
      about += "Settings found in command line: " + loadedSettingsFromCmdLine_ + Utils.nl;
      about += "AppData folder: " + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro") + Utils.nl;
      about += Utils.nl;
      about += "© Copyright Northwind Sensors Inc 2019" + Utils.nl;
      about += Utils.nl;
      about += "No warranty" + Utils.nl;
      about += "This program is distributed as it is, without warranty of any kind, either expressed or implied, including, ";
      about += "but not limited to, the implied warranties of merchantability and fitness for a particular purpose." + Utils.nl;
      about += Utils.nl;
      about += "https://www.northwind.example" + Utils.nl;
      MessageBox.Show(about, "About this software", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
    }


    /// <summary>
    /// Help on command line parameters
    /// </summary>  
    private void itemShowCmdPara_Click(object sender, RoutedEventArgs e)
    {
      MessageBox.Show("With the parameter -settings you can load window settings at startup. Examples:" + Utils.nlnl +
                      "CyveTro.exe -settings=MyDesiredSettings.settings" + Utils.nlnl +
                      "CyveTro.exe \"-settings=my desired settings.settings\"" + Utils.nlnl +
                      "CyveTro.exe -settings=c:\\Lorvedor\\MyDesiredSettings.settings" + Utils.nlnl +
                      "CyveTro.exe \"-settings=c:\\Lorvedor\\my desired settings.settings\"",
                      "Parameter Help", MessageBoxButton.OK, MessageBoxImage.Information);
    }


    public Lorvedor.PluginFramework.Plugin findPlugin(string name, out int count)
    {
      // Compares only the simple type name, counts every match and returns the last match in list
      // order, or null with count 0.
      count = 0;
      Lorvedor.PluginFramework.Plugin plugin = null;
      lock (plugins_)
      {
        foreach (var p in plugins_)
        {
          if (p.GetType().Name == name)
          {
            count += 1;
            plugin = p;
          }
        }
      }

      return plugin;
    }

    private void bttnBrowseGrabbingFilename_Click(object sender, RoutedEventArgs e)
    {
      // Neither existence nor overwriting is checked here; the Start handler asks before
      // overwriting.
      var dialog = new Microsoft.Win32.SaveFileDialog()
      {
        CheckFileExists = false,
        OverwritePrompt = false,
        Filter = "Lorvedor stream (*.bltstream)|*.bltstream",
      };
      if (dialog.ShowDialog() == true)
      {
        settings_.grabbingFilename = dialog.FileName;
      }
    }

    private void bttnStartStopGrabbing_Click(object sender, RoutedEventArgs e)
    {
      // GrabbingActive decides the action. Stopping runs on a pool thread and changes the state
      // and button text only when the API returns OK.
      if (settings_.GrabbingActive == true)
      {
        ThreadPool.QueueUserWorkItem(_ =>
        {
          C.Status status = lorvedorTofApi_.stopGrabbing();
          if (status != C.Status.OK)
          {
            MessageBox.Show("Could not stop grabbing: " + status, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
          }
          else
          {
            settings_.GrabbingActive = false;
            settings_.GrabbingBttnText = "Start grabbing frames";
          }
        });
      }
      else
      {
        string filename = settings_.grabbingFilename;
        if (string.IsNullOrWhiteSpace(filename))
        {
          MessageBox.Show("Please specify a filename", "No filename given", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }
        // The extension check is case-sensitive: run becomes run.bltstream, and run.BLTSTREAM
        // becomes run.BLTSTREAM.bltstream.
        if (filename.EndsWith(".bltstream") == false)
        {
          filename += ".bltstream";
        }
        if (File.Exists(filename))
        {
          if (MessageBox.Show("Do you want to overwrite " + filename + "?", "Overwrite?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.No)
          {
            return;
          }
        }
        try
        {
          // The parent folder is created first, then writing a one-byte file checks that the name
          // is writable and truncates any old file, before grabbing starts on a pool thread.
          System.IO.Directory.CreateDirectory(System.IO.Directory.GetParent(filename).FullName);
          File.WriteAllBytes(filename, new byte[] { 0x01 });
        }
        catch
        {
          MessageBox.Show("Please specify a valid filename", "Filename invalid", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }
        // The normalized name is stored before grabbing starts.
        settings_.grabbingFilename = filename;

        ThreadPool.QueueUserWorkItem(_ =>
        {
          try
          {
            LorvedorTofApiExt.Structs.GrabbingConfig grabbingConfig = new LorvedorTofApiExt.Structs.GrabbingConfig();
            grabbingConfig.filename = filename;
            C.Status status = lorvedorTofApi_.startGrabbing(grabbingConfig);
            if (status != C.Status.OK)
            {
              MessageBox.Show("Could not start grabbing: " + status, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
              // When the API is not reading from a stream file, a successful recording becomes the
              // configured stream file, so switching to that interface replays it.
              if (lorvedorTofApi_.settings.configInterfaceType != C.InterfaceType.Bltstream)
              {
                settings_.LorvedorTofApiSettings.configBltstreamFilename = filename;
              }
              settings_.GrabbingActive = true;
              settings_.GrabbingBttnText = "Stop grabbing frames";
            }
          }
          catch (Exception ex)
          {
            MessageBox.Show("Could not start grabbing: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
          }
        });
      }
    }

    private void bttnCopyLog_Click(object sender, RoutedEventArgs e)
    {
      // Copies the visible log text; SetDataObject with true keeps it on the clipboard after the
      // program exits.
      lock (tbLog)
      {
        Clipboard.SetDataObject(tbLog.Text, true);
      }
    }

    private void bttnClearLog_Click(object sender, RoutedEventArgs e)
    {
      // Empties the holder; tbLog is only updated by the ping/log thread.
      logLinesHolder_.clear();
    }

    public void showDeviceInfo()
    {
      // Runs on the UI thread through BeginInvoke. The first call finds the field null, and a
      // closed window cannot be shown again; either exception leads to a new window. Otherwise the
      // open one is refreshed and brought forward.
      this.Dispatcher.BeginInvoke((Action)(() =>
      {
        try
        {
          deviceInfoWindow_.bttnRefresh_Click(null, null);
          deviceInfoWindow_.Show();
          deviceInfoWindow_.Activate();
        }
        catch
        {
          deviceInfoWindow_ = new DeviceInfoWindow(lorvedorTofApi_);
          deviceInfoWindow_.Show();
          deviceInfoWindow_.Activate();
        }
      }));
    }

    private void bttnDiscover_Click(object sender, RoutedEventArgs e)
    {
      // Discovery opens through openPlugin with empty settings, so an instance that is already
      // open may be reused.
      var pluginType = Lorvedor.PluginFramework.Plugin.getPluginType("Discovery");
      if (pluginType == null)
      {
        MessageBox.Show("The discovery plugin is not included in this release", "Discovery not found", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
        return;
      }
      openPlugin(pluginType, lorvedorTofApi_, new Dictionary<string, object>() { });
    }

    private void comboUdpDataIpAddr_DropDownOpened(object sender, EventArgs e)
    {
      // The typed text is saved before the items are cleared and restored afterwards. The list
      // offers the fixed first entry, every local address (or one fixed address when none are
      // found) and an empty entry.
      var currentText = comboUdpDataIpAddr.Text;      
      comboUdpDataIpAddr.Items.Clear();
      comboUdpDataIpAddr.Items.Add("224.0.0.1"); // multicast
      var localAddresses = Os.GetLocalIPAddresses();
      if (localAddresses.Count > 0)
      {
        foreach (var ip in localAddresses)
        {
          comboUdpDataIpAddr.Items.Add(ip);
        }
      }
      else
      {
        comboUdpDataIpAddr.Items.Add("192.168.0.1");
      }
      comboUdpDataIpAddr.Items.Add("");
      comboUdpDataIpAddr.Text = currentText;
    }
    #endregion
  }
}
