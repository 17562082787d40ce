/*
 * Holds the application's main window and UI state as one MasterSettings object. Each persisted
 * value lives in one Setting object that two properties share: the PascalCase one, marked
 * Persistent, reads and writes its target side, and the camelCase one, marked Validated, reads and
 * writes its source side. Values that are not saved are plain fields changed through
 * setNotPersistent. The constructor calls collectProperties only after every field initializer has
 * run, so each Setting object already exists when it is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;

using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using System.Reflection;
using System.Windows.Interop;
using Microsoft.Win32;


namespace Lorvedor.PluginHosts
{
  /// <summary>
  /// This is the overall settings for the whole application,
  /// i.e. it is the application's master settings.
  /// </summary>
  public class CyveTroSettings : MasterSettings
  {
    /// <summary>
    /// Runtime-only flag, excluded from saving by its NotPersistent attribute and changed only
    /// through setNotPersistent.
    /// </summary>
    protected bool pause_ = false;
    [NotPersistent]
    public bool Pause { get => pause_; set => setNotPersistent(ref pause_, value); }

    /**************************************/

    #region Own members
    //--------------------------------------

    protected bool grabbingActive_ = false;

    //--------------------------------------
    #endregion Own members

    /**************************************/


    #region Class initialization
    //--------------------------------------

    public CyveTroSettings(
    ) : base(
    )
    {
      // Runs after the base constructor and after every field initializer, so all the Setting
      // objects and plain fields below are already built here.
      collectProperties();
    } // ctor

    //--------------------------------------
    #endregion Class initialization




    /***************************************/


    #region Boilerplate
    //--------------------------------------

    protected SettingPlain<WindowState> windowState_ = new SettingPlain<WindowState>(System.Windows.WindowState.Normal);
    /// <summary>
    /// WindowState and windowState differ only in case and share windowState_: the first goes
    /// through targetVal and setTarget, the second through sourceVal and setSource, each passing
    /// its own name via nameof, so renaming either property also changes the name string it passes.
    /// </summary>
    [Persistent]
    public WindowState WindowState
    {
      get => windowState_.targetVal;
      set => windowState_.setTarget(value, nameof(WindowState));
    }
    [Validated]
    public WindowState windowState
    {
      get => windowState_.sourceVal;
      set => windowState_.setSource(value, nameof(windowState));
    }


    /// <summary>
    /// The window starts at 20, 20 with a size of 400 by 600; each of these fields follows the same
    /// target and source pairing as windowState_.
    /// </summary>
    protected SettingPlain<double> posX_ = new SettingPlain<double>(20);
    [Persistent]
    public double PosX
    {
      get => posX_.targetVal;
      set => posX_.setTarget(value, nameof(PosX));
    }
    [Validated]
    public double posX
    {
      get => posX_.sourceVal;
      set => posX_.setSource(value, nameof(posX));
    }


    protected SettingPlain<double> posY_ = new SettingPlain<double>(20);
    [Persistent]
    public double PosY
    {
      get => posY_.targetVal;
      set => posY_.setTarget(value, nameof(PosY));
    }
    [Validated]
    public double posY
    {
      get => posY_.sourceVal;
      set => posY_.setSource(value, nameof(posY));
    }


    protected SettingPlain<double> width_ = new SettingPlain<double>(400);
    [Persistent]
    public double Width
    {
      get => width_.targetVal;
      set => width_.setTarget(value, nameof(Width));
    }
    [Validated]
    public double width
    {
      get => width_.sourceVal;
      set => width_.setSource(value, nameof(width));
    }


    protected SettingPlain<double> height_ = new SettingPlain<double>(600);
    [Persistent]
    public double Height
    {
      get => height_.targetVal;
      set => height_.setTarget(value, nameof(Height));
    }
    [Validated]
    public double height
    {
      get => height_.sourceVal;
      set => height_.setSource(value, nameof(height));
    }

    //--------------------------------------
    #endregion Boilerplate

    /***************************************/


    #region Additional persistent settings
    //--------------------------------------

    protected SettingPlain<bool> connectAtStartup_ = new SettingPlain<bool>(false);
    [Persistent]
    public bool ConnectAtStartup
    {
      get => connectAtStartup_.targetVal;
      set => connectAtStartup_.setTarget(value, nameof(ConnectAtStartup));
    }
    [Validated]
    public bool connectAtStartup
    {
      get => connectAtStartup_.sourceVal;
      set => connectAtStartup_.setSource(value, nameof(connectAtStartup));
    }


    /// <summary>
    /// The three Config...Expanded flags default to true, false and false in the order declared.
    /// </summary>
    protected SettingPlain<bool> configConnectionExpanded_ = new SettingPlain<bool>(true);
    [Persistent]
    public bool ConfigConnectionExpanded
    {
      get => configConnectionExpanded_.targetVal;
      set => configConnectionExpanded_.setTarget(value, nameof(ConfigConnectionExpanded));
    }
    [Validated]
    public bool configConnectionExpanded
    {
      get => configConnectionExpanded_.sourceVal;
      set => configConnectionExpanded_.setSource(value, nameof(configConnectionExpanded));
    }


    protected SettingPlain<bool> configSettingsExpanded_ = new SettingPlain<bool>(false);
    [Persistent]
    public bool ConfigSettingsExpanded
    {
      get => configSettingsExpanded_.targetVal;
      set => configSettingsExpanded_.setTarget(value, nameof(ConfigSettingsExpanded));
    }
    [Validated]
    public bool configSettingsExpanded
    {
      get => configSettingsExpanded_.sourceVal;
      set => configSettingsExpanded_.setSource(value, nameof(configSettingsExpanded));
    }


    protected SettingPlain<bool> configAdvancedExpanded_ = new SettingPlain<bool>(false);
    [Persistent]
    public bool ConfigAdvancedExpanded
    {
      get => configAdvancedExpanded_.targetVal;
      set => configAdvancedExpanded_.setTarget(value, nameof(ConfigAdvancedExpanded));
    }
    [Validated]
    public bool configAdvancedExpanded
    {
      get => configAdvancedExpanded_.sourceVal;
      set => configAdvancedExpanded_.setSource(value, nameof(configAdvancedExpanded));
    }


    /// <summary>
    /// Unlike the plain settings, this one is a SettingStringString created with null as its first
    /// argument and Validation.filenameValidation as its second.
    /// </summary>
    protected SettingStringString grabbingFilename_ = new SettingStringString(null, Lorvedor.Settings.Validation.filenameValidation, null, null);
    [Persistent]
    public string GrabbingFilename
    {
      get => grabbingFilename_.targetVal;
      set => grabbingFilename_.setTarget(value, nameof(GrabbingFilename));
    }
    [Validated]
    public string grabbingFilename
    {
      get => grabbingFilename_.sourceVal;
      set => grabbingFilename_.setSource(value, nameof(grabbingFilename));
    }

    //--------------------------------------
    #endregion Additional persistent settings

    /***************************************/


    //--------------------------------------
    #region Own properties
    //--------------------------------------

    protected string windowTitle_ = "CyveTro V" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
    /// <summary>
    /// Built once from the assembly version, cut to three parts, e.g. 1.4.2 gives "CyveTro
    /// V1.4.2".
    /// </summary>
    [NotPersistent]
    public string WindowTitle { get => windowTitle_; set => setNotPersistent(ref windowTitle_, value); }


    /// <summary>
    /// Text and colour are separate properties starting as empty and red, so setting the text
    /// leaves the brush as it was.
    /// </summary>
    protected string pingMessage_ = "";
    [NotPersistent]
    public string PingMessage { get => pingMessage_; set => setNotPersistent(ref pingMessage_, value); }


    protected SolidColorBrush pingMessageColor_ = Brushes.Red;
    [NotPersistent]
    public SolidColorBrush PingMessageColor { get => pingMessageColor_; set => setNotPersistent(ref pingMessageColor_, value); }


    /// <summary>
    /// A star row with weight 0 gets no share of the free space, so a grid row given this height
    /// starts with zero height until a nonzero value is set.
    /// </summary>
    protected GridLength rowDefinitionLogGridHeight_ = new GridLength(0, GridUnitType.Star);
    [NotPersistent]
    public GridLength RowDefinitionLogGridHeight { get => rowDefinitionLogGridHeight_; set => setNotPersistent(ref rowDefinitionLogGridHeight_, value); }


    /// <summary>
    /// LogText starts empty and LogTimeMessage starts as "Log"; neither is saved.
    /// </summary>
    protected string logText_ = "";
    [NotPersistent]
    public string LogText { get => logText_; set => setNotPersistent(ref logText_, value); }


    protected string logTimeMessage_ = "Log";
    [NotPersistent]
    public string LogTimeMessage { get => logTimeMessage_; set => setNotPersistent(ref logTimeMessage_, value); }


    /// <summary>
    /// Backed by grabbingActive_, which is declared under Own members rather than beside this
    /// property.
    /// </summary>
    [NotPersistent]
    public bool GrabbingActive
    {
      get => grabbingActive_;
      set => setNotPersistent(ref grabbingActive_, value);
    }


    /// <summary>
    /// Starts as "Start grabbing frames"; in this class nothing ties it to GrabbingActive, so the
    /// two are set separately.
    /// </summary>
    protected string grabbingBttnText_ = "Start grabbing frames";
    [NotPersistent]
    public string GrabbingBttnText { get => grabbingBttnText_; set => setNotPersistent(ref grabbingBttnText_, value); }


    /// <summary>
    /// Starts as "-/0" and, like the other transient values, is only stored through
    /// setNotPersistent.
    /// </summary>
    protected string streamPosInput_ = "-/0";
    [NotPersistent]
    public string StreamPosInput { get => streamPosInput_; set => setNotPersistent(ref streamPosInput_, value); }

    //--------------------------------------
    #endregion Own properties
    /***************************************/

  } // CyveTroSettings
} // PluginHosts
