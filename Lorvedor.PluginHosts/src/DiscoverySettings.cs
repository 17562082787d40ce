/*
 * Holds the Discovery window's settings as a PluginSettings object built from the master settings,
 * the TOF API settings and a plugin type string, all passed to the base constructor. Each
 * persisted value sits in one Setting object read through a Persistent property and a Validated
 * property, while InProgress and WindowTitle are plain fields changed through setNotPersistent.
 * The constructor calls collectProperties once every field initializer has run.
 */
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using System.Net.NetworkInformation;
using System.Threading;
using System.Resources;
using Microsoft.Win32;
using SysafenExtensions;
using LorvedorTofApiExt;
using LorvedorTofApiExt.C;

namespace Lorvedor.PluginHosts
{
  public class DiscoverySettings : PluginSettings
  {
    #region Own members
    //--------------------------------------

    private bool inProgress_ = false;
    /// <summary>
    /// Runtime-only flag, not saved; like the other transient values it changes only through
    /// setNotPersistent.
    /// </summary>
    [NotPersistent]
    public bool InProgress { get { return inProgress_; } set { setNotPersistent(ref inProgress_, value); } }

    //--------------------------------------
    #endregion Own members

    /**************************************/


    #region Class initialization
    //--------------------------------------

    public DiscoverySettings(
      MasterSettings masterSettings,
      LorvedorTofApiSettings lorvedorTofApiSettings,
      string pluginType
    ) : base(masterSettings, lorvedorTofApiSettings, pluginType)
    {
      // Called last, when the base constructor and all field initializers have run, so each
      // Setting object below already exists.
      collectProperties();
    } // ctor

    //--------------------------------------
    #endregion Class initialization

    /***************************************/


    #region Boilerplate
    //--------------------------------------

    protected Settings.SettingPlain<System.Windows.WindowState> windowState_ = new Settings.SettingPlain<System.Windows.WindowState>(System.Windows.WindowState.Normal);
    /// <summary>
    /// Both properties wrap windowState_ and differ only in case; each passes its own name via
    /// nameof to setTarget or setSource.
    /// </summary>
    [Persistent]
    public System.Windows.WindowState WindowState
    {
      get => windowState_.targetVal;
      set => windowState_.setTarget(value, nameof(WindowState));
    }
    [Validated]
    public System.Windows.WindowState windowState
    {
      get => windowState_.sourceVal;
      set => windowState_.setSource(value, nameof(windowState));
    }


    /// <summary>
    /// Default placement is 420, 20 at a size of 450 by 300, unlike the main window's 20, 20 and
    /// 400 by 600.
    /// </summary>
    protected SettingPlain<double> posX_ = new SettingPlain<double>(420);
    [Persistent]
    public double PosX
    {
      get { return posX_.targetVal; }
      set { posX_.setTarget(value, nameof(PosX)); }
    }
    [Validated]
    public double posX { get { return posX_.sourceVal; } set {posX_.setSource(value, nameof(posX)); } }


    protected SettingPlain<double> posY_ = new SettingPlain<double>(20);
    [Persistent]
    public double PosY
    {
      get { return posY_.targetVal; }
      set { posY_.setTarget(value, nameof(PosY)); }
    }
    [Validated]
    public double posY { get { return posY_.sourceVal; } set { posY_.setSource(value, nameof(posY)); } }


    protected SettingPlain<double> width_ = new SettingPlain<double>(450);
    [Persistent]
    public double Width
    {
      get { return width_.targetVal; }
      set { width_.setTarget(value, nameof(Width)); }
    }
    [Validated]
    public double width { get { return width_.sourceVal; } set { width_.setSource(value, nameof(width)); } }


    protected SettingPlain<double> height_ = new SettingPlain<double>(300);
    [Persistent]
    public double Height
    {
      get { return height_.targetVal; }
      set { height_.setTarget(value, nameof(Height)); }
    }
    [Validated]
    public double height { get { return height_.sourceVal; } set { height_.setSource(value, nameof(height)); } }

    //--------------------------------------
    #endregion Boilerplate

    /***************************************/


    #region Additional persistent settings
    //--------------------------------------

    protected SettingNumberString<double> timeout_ = new SettingNumberString<double>(5, 5, 0.01, 60);
    /// <summary>
    /// The saved form is a string while the validated form is a double, both kept by one
    /// SettingNumberString&lt;double&gt;; writing either side goes through that object with the
    /// property's own name.
    /// </summary>
    [Persistent]
    public string Timeout
    {
      get => timeout_.targetVal;
      set => timeout_.setTarget(value, nameof(Timeout));
    }
    [Validated]
    public double timeout
    {
      get => timeout_.sourceVal;
      set => timeout_.setSource(value, nameof(timeout));
    }


    /// <summary>
    /// Same string and number pairing as Timeout, with a ushort as the number side.
    /// </summary>
    protected SettingNumberString<ushort> callbackPort_ = new SettingNumberString<ushort>(0, 0, 1, 65535);
    [Persistent]
    public string CallbackPort
    {
      get => callbackPort_.targetVal;
      set => callbackPort_.setTarget(value, nameof(CallbackPort));
    }
    [Validated]
    public ushort callbackPort  {
        get => callbackPort_.sourceVal;
        set => callbackPort_.setSource(value, nameof(callbackPort));
    }

    //--------------------------------------
    #endregion Additional persistent settings

    /***************************************/



    #region NOT persistent properties
    //--------------------------------------


    private string windowTitle_ = "Discovery - CyveTro";
    /// <summary>
    /// Plain string, not saved; changes go through setNotPersistent.
    /// </summary>
    [NotPersistent]
    public string WindowTitle { get { return windowTitle_; } set { setNotPersistent(ref windowTitle_, value); } }

    //--------------------------------------
    #endregion NOT persistent properties
    /***************************************/


  } // Settings
} // plugin host
