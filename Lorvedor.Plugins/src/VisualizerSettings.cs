using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using LorvedorTofApiExt;
using LorvedorTofApiExt.Classes;

namespace Lorvedor.Plugins
{
    /// <summary>
    /// Settings model for the main visualizer window. Most values are held twice: a Pascal-cased
    /// string or plain property marked Persistent (the target value) and a camel-cased typed
    /// property marked Validated (the source value), both backed by one Setting object.
    /// </summary>
    public class VisualizerSettings : PluginSettings
    {
        /// <summary>
        /// collectProperties runs after the base constructor, so every backing store declared below
        /// is already initialised when it runs.
        /// </summary>
        public VisualizerSettings(MasterSettings masterSettings, LorvedorTofApiSettings lorvedorTofApiSettings, string pluginType)
            : base(masterSettings, lorvedorTofApiSettings, pluginType)
        {
            // Must stay the last step of the constructor so that field initialisers above have
            // produced their Setting objects before they are gathered.
            collectProperties();
        }

        /* Section: backing stores */

        /// <summary>
        /// Current windows state of the window, i.e. maximized, minimized, normal.
        /// </summary>
        private SettingPlain<WindowState> windowState_ = new SettingPlain<WindowState>(WindowState.Normal);

        /// <summary>
        /// Current position of the left border of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        private SettingPlain<double> posX_ = new SettingPlain<double>(420);

        /// <summary>
        /// Current position of the top border of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        private SettingPlain<double> posY_ = new SettingPlain<double>(20);

        /// <summary>
        /// Current width of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        private SettingPlain<double> width_ = new SettingPlain<double>(1000);

        /// <summary>
        /// Current height of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        private SettingPlain<double> height_ = new SettingPlain<double>(820);

        /// <summary>
        /// Integration time in us.
        /// </summary>
        private SettingNumberString<int> integrationTime_ = new SettingNumberString<int>(0, 0, 1, 99999);

        /// <summary>
        /// Frame rate in Herz, i.e. images per second.
        /// </summary>
        private SettingNumberString<float> frameRate_ = new SettingNumberString<float>(0, 0, 1f / 1000, 99999);
        /// <summary>
        /// Both the first and second arguments are float.MinValue while the range runs from -99999
        /// to 99999, so the starting value sits outside the accepted range until a real offset is
        /// assigned.
        /// </summary>
        private SettingNumberString<float> distOffset_ = new SettingNumberString<float>(float.MinValue, float.MinValue, -99999, 99999);
        /// <summary>
        /// Same argument pattern as integration time: starts at 0 with a lower bound of 1, so 0
        /// falls outside the range that a valid frequency would have.
        /// </summary>
        private SettingNumberString<double> modulationFrequency_ = new SettingNumberString<double>(0, 0, 1, 99999);

        /// <summary>
        /// Illumination Power graphical index: 1..15 where -1 is Undefined, i.e. it means that we need to take the value from the ILL_CONFIG.LUT register. Startup Illumination Power value: create the user config file for illumination power, retrieve its value according to this mode: 0, 1, 2 or 3, then load the frame streamer and enable it, then wait for 3 to 5 frames to arrive and finally set the illumination power value to the illumination register.
        /// </summary>
        private SettingNumberString<int> illuminationPower_ = new SettingNumberString<int>(-1, -1, 0, 100);

        /// <summary>
        /// Region of interest for revealing or highlighting.
        /// </summary>
        private SettingPlain<Roi> roi_ = new SettingPlain<Roi>(Roi.none);

        /// <summary>
        /// Number of frames on which to compute an average
        /// </summary>
        private SettingNumberString<int> slidingAverageCount_ = new SettingNumberString<int>(10, 0, 1, 200);

        /// <summary>
        /// Whether to show the controls of this visualizer
        /// </summary>
        private SettingPlain<bool> controlsExpanded_ = new SettingPlain<bool>(false);

        /// <summary>
        /// List of opened windows, i.e. Views
        /// </summary>
        protected List<ModuleSettings> viewHolders_ = new List<ModuleSettings>();

        /// <summary>
        /// List of opened register access trees, i.e. Sensor or Illumination Rw
        /// </summary>
        protected List<ModuleSettings> registerAccesses_ = new List<ModuleSettings>();

        /* Section: properties */

        /// <summary>
        /// persistent.
        /// Current windows state of the window, i.e. maximized, minimized, normal.
        /// </summary>
        [Settings.Persistent]
        public WindowState WindowState
        {
            // The Persistent side exposes the target value; setting it goes through setTarget,
            // whereas the camel-cased twin below goes through setSource. Keep the two paths apart
            // when binding.
            get { return windowState_.targetVal; }
            set { windowState_.setTarget(value); }
        }

        /// <summary>
        /// persistent.
        /// Current windows state of the window, i.e. maximized, minimized, normal.
        /// </summary>
        [Validated]
        public WindowState windowState
        {
            // Typed source side of the same backing store as WindowState above; reading it gives
            // sourceVal, not targetVal, so the two can differ.
            get { return windowState_.sourceVal; }
            set { windowState_.setSource(value); }
        }

        /// <summary>
        /// persistent.
        /// Current position of the left border of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        [Settings.Persistent]
        public double PosX
        {
            // Same target/source split as WindowState; PosX and posX share posX_, with a default
            // of 420.
            get { return posX_.targetVal; }
            set { posX_.setTarget(value); }
        }

        /// <summary>
        /// persistent.
        /// Current position of the left border of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        [Validated]
        public double posX
        {
            // Source side of posX_.
            get { return posX_.sourceVal; }
            set { posX_.setSource(value); }
        }

        /// <summary>
        /// persistent.
        /// Current position of the top border of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        [Settings.Persistent]
        public double PosY
        {
            // Target side of posY_, defaulting to 20.
            get { return posY_.targetVal; }
            set { posY_.setTarget(value); }
        }

        /// <summary>
        /// persistent.
        /// Current position of the top border of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        [Validated]
        public double posY
        {
            // Source side of posY_.
            get { return posY_.sourceVal; }
            set { posY_.setSource(value); }
        }

        /// <summary>
        /// persistent.
        /// Current width of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        [Settings.Persistent]
        public double Width
        {
            // Target side of width_, defaulting to 1000, which matches minWidth_ below.
            get { return width_.targetVal; }
            set { width_.setTarget(value); }
        }

        /// <summary>
        /// persistent.
        /// Current width of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        [Validated]
        public double width
        {
            // Source side of width_.
            get { return width_.sourceVal; }
            set { width_.setSource(value); }
        }

        /// <summary>
        /// persistent.
        /// Current height of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        [Settings.Persistent]
        public double Height
        {
            // Target side of height_, defaulting to 820, which matches minHeight_ below.
            get { return height_.targetVal; }
            set { height_.setTarget(value); }
        }

        /// <summary>
        /// persistent.
        /// Current height of the window, which is mapped to this visualizer, i.e. mainWindow.
        /// </summary>
        [Validated]
        public double height
        {
            // Source side of height_.
            get { return height_.sourceVal; }
            set { height_.setSource(value); }
        }

        /// <summary>
        /// persistent, String.
        /// Integration time in us.
        /// </summary>
        [Settings.Persistent]
        public string IntegrationTime
        {
            // The persistent side is a string, while the validated twin is an int parsed into the
            // range 1 to 99999.
            get { return integrationTime_.targetVal; }
            set { integrationTime_.setTarget(value); }
        }

        /// <summary>
        /// persistent, Int32.
        /// Integration time in us.
        /// </summary>
        [Validated]
        public int integrationTime
        {
            // Typed source value of integrationTime_; it starts at 0, below the lower bound of 1.
            get { return integrationTime_.sourceVal; }
            set { integrationTime_.setSource(value); }
        }

        /// <summary>
        /// persistent, String.
        /// Frame rate in Herz, i.e. images per second.
        /// </summary>
        [Settings.Persistent]
        public string FrameRate
        {
            // String target side of frameRate_; the range starts at 1/1000, that is 0.001.
            get { return frameRate_.targetVal; }
            set { frameRate_.setTarget(value); }
        }

        /// <summary>
        /// persistent, Float.
        /// Frame rate in Herz, i.e. images per second.
        /// </summary>
        [Validated]
        public float frameRate
        {
            // Typed float source of frameRate_, starting at 0.
            get { return frameRate_.sourceVal; }
            set { frameRate_.setSource(value); }
        }

        /// <summary>
        /// persistent, String.
        /// Offset to the distance in meters about to be added.
        /// </summary>
        [Settings.Persistent]
        public string DistOffset
        {
            // String target side of distOffset_.
            get { return distOffset_.targetVal; }
            set { distOffset_.setTarget(value); }
        }

        /// <summary>
        /// persistent, Float.
        /// Offset to the distance in meters about to be added.
        /// </summary>
        [Validated]
        public float distOffset
        {
            // Typed source of distOffset_; it reads float.MinValue until an offset has been set.
            get { return distOffset_.sourceVal; }
            set { distOffset_.setSource(value); }
        }

        /// <summary>
        /// persistent, String.
        /// Illumination Modulation Frequency in kHz.
        /// </summary>
        [Settings.Persistent]
        public string ModulationFrequency
        {
            // String target side of modulationFrequency_.
            get { return modulationFrequency_.targetVal; }
            set { modulationFrequency_.setTarget(value); }
        }

        /// <summary>
        /// persistent, Double.
        /// Illumination Modulation Frequency in kHz.
        /// </summary>
        [Validated]
        public double modulationFrequency
        {
            // Typed double source of modulationFrequency_.
            get { return modulationFrequency_.sourceVal; }
            set { modulationFrequency_.setSource(value); }
        }

        /// <summary>
        /// persistent, String.
        /// Illumination Power graphical index: 1..15 where -1 is Undefined, i.e. it means that we need to take the value from the ILL_CONFIG.LUT register. Startup Illumination Power value: create the user config file for illumination power, retrieve its value according to this mode: 0, 1, 2 or 3, then load the frame streamer and enable it, then wait for 3 to 5 frames to arrive and finally set the illumination power value to the illumination register.
        /// </summary>
        [Settings.Persistent]
        public string IlluminationPower
        {
            // String target side of illuminationPower_. The accepted range is 0 to 100, and the
            // start value is -1, the undefined marker.
            get { return illuminationPower_.targetVal; }
            set { illuminationPower_.setTarget(value); }
        }

        /// <summary>
        /// persistent, Int32.
        /// Illumination Power graphical index: 1..15. Startup Illumination Power value: create the user config file for illumination power, retrieve its value according to this mode: 0, 1, 2 or 3, then load the frame streamer and enable it, then wait for 3 to 5 frames to arrive and finally set the illumination power value to the illumination register.
        /// </summary>
        [Validated]
        public int illuminationPower
        {
            // Typed source of illuminationPower_; -1 means no power has been chosen yet.
            get { return illuminationPower_.sourceVal; }
            set { illuminationPower_.setSource(value); }
        }

        /// <summary>
        /// persistent, Roi.
        /// Region of interest for revealing or highlighting.
        /// </summary>
        [Settings.Persistent]
        public Roi Roi
        {
            // Target side of roi_, defaulting to Roi.none.
            get { return roi_.targetVal; }
            set { roi_.setTarget(value); }
        }

        /// <summary>
        /// persistent, Roi.
        /// Region of interest for revealing or highlighting.
        /// </summary>
        [Validated]
        public Roi roi
        {
            // Source side of roi_.
            get { return roi_.sourceVal; }
            set { roi_.setSource(value); }
        }

        /// <summary>
        /// persistent, String.
        /// Number of frames on which to compute an average
        /// </summary>
        [Settings.Persistent]
        public string SlidingAverageCount
        {
            // String target side of slidingAverageCount_; its default is 10, inside the range 1 to
            // 200.
            get { return slidingAverageCount_.targetVal; }
            set { slidingAverageCount_.setTarget(value); }
        }

        /// <summary>
        /// persistent, Int32.
        /// Number of frames on which to compute an average
        /// </summary>
        [Validated]
        public int slidingAverageCount
        {
            // Typed source of slidingAverageCount_, starting at 0.
            get { return slidingAverageCount_.sourceVal; }
            set { slidingAverageCount_.setSource(value); }
        }

        /// <summary>
        /// persistent, Bool.
        /// Whether to show the controls of this visualizer
        /// </summary>
        [Settings.Persistent]
        public bool ControlsExpanded
        {
            // Target side of controlsExpanded_, which starts as false.
            get { return controlsExpanded_.targetVal; }
            set { controlsExpanded_.setTarget(value); }
        }

        /// <summary>
        /// persistent, Bool.
        /// Whether to show the controls of this visualizer
        /// </summary>
        [Validated]
        public bool controlsExpanded
        {
            // Source side of controlsExpanded_.
            get { return controlsExpanded_.sourceVal; }
            set { controlsExpanded_.setSource(value); }
        }

        /// <summary>
        /// persistent.
        /// List of opened windows, i.e. Views
        /// </summary>
        [Nested]
        public List<ModuleSettings> ViewHolders
        {
            // Nested list of per-view settings; replacing it goes through setNotPersistent rather
            // than a target/source pair.
            get { return viewHolders_; }
            set { setNotPersistent(ref viewHolders_, value); }
        }

        /// <summary>
        /// persistent.
        /// List of opened register access trees, i.e. Sensor or Illumination Rw
        /// </summary>
        [Nested]
        public List<ModuleSettings> RegisterAccesses
        {
            // Nested list of register access settings, handled like ViewHolders.
            get { return registerAccesses_; }
            set { setNotPersistent(ref registerAccesses_, value); }
        }

        // NOT PERSISTENT - START

        /// <summary>
        /// not persistent.
        /// Title of the main window.
        /// </summary>
        private string windowTitle_ = "Visualizer - Lorvedor ToF Suite";

        /// <summary>
        /// not persistent.
        /// Minimum width of the main window.
        /// NOTE: Since for the next refactoring I needed a minimum initial size > minimum size required then I hard set these
        /// properties so that they won't get overwritten by the saved version when StorageManager/deserialize/save methods are called.
        /// </summary>
        private double minWidth_ = 1000;

        /// <summary>
        /// not persistent.
        /// Minimum height of the main window.
        /// NOTE: Since for the next refactoring I needed a minimum initial size > minimum size required then I hard set these
        /// properties so that they won't get overwritten by the saved version when StorageManager/deserialize/save methods are called.
        /// </summary>
        private double minHeight_ = 820;

        /// <summary>
        /// not persistent.
        /// Indicator: MenuItem "EVK Configuration" Visibility: Collapsed or Visible
        /// </summary>
        private Visibility menuItemEvkConfigurationVisibility_ = Visibility.Collapsed;

        /// <summary>
        /// not persistent.
        /// Indicator: tempIllum color.
        /// </summary>
        private SolidColorBrush tempIllumColor_ = Brushes.Transparent;

        /// <summary>
        /// not persistent.
        /// Indicator: tempIllum temperature in degrees Celsius.
        /// </summary>
        private string tempIllum_ = "N.a.";

        /// <summary>
        /// not persistent.
        /// Indicator: tempSensor temperature in degrees Celsius.
        /// </summary>
        private string tempSensor_ = "N.a.";

        /// <summary>
        /// not persistent.
        /// Indicator: tempGeneric temperature in degrees Celsius.
        /// </summary>
        private string tempGeneric_ = "N.a.";

        /// <summary>
        /// not persistent.
        /// Indicator: fpsProduced color.
        /// </summary>
        private SolidColorBrush fpsProducedColor_ = Brushes.Transparent;

        /// <summary>
        /// not persistent.
        /// Indicator: fpsProduced frames per second, i.e. Hz.
        /// </summary>
        private string fpsProduced_ = "N.a.";
        /// <summary>
        /// The only indicator without an initial value, so it reads null until it is first set.
        /// </summary>
        private string fpsProducedToolTip_;

        /// <summary>
        /// not persistent.
        /// Indicator: fpsReceived frames per second, i.e. Hz.
        /// </summary>
        private string fpsReceived_ = "N.a.";

        /// <summary>
        /// not persistent.
        /// Indicator: Firmware version string.
        /// </summary>
        private string fwVersion_ = "N.a.";

        /// <summary>
        /// not persistent.
        /// Filename to save the Lorvedor stream when refactored, so that it is shared amongst visulzer, autonput and so forth.
        /// </summary>
        private string saveBltstreamFilename_ = "";

        /// <summary>
        /// not persistent.
        /// Mouse position in the currently displayed image.
        /// </summary>
        private Point mousePos_ = new Point(-1, -1);

        /// <summary>
        /// Everything from here down is marked NotPersistent: these values are set through
        /// setNotPersistent and are never held as a target/source pair.
        /// </summary>
        [NotPersistent]
        public string WindowTitle
        {
            get { return windowTitle_; }
            set { setNotPersistent(ref windowTitle_, value); }
        }

        /// <summary>
        /// The minimum size is kept out of persistence so that a stored value cannot overwrite it
        /// on load; it equals the default width.
        /// </summary>
        [NotPersistent]
        public double MinWidth
        {
            get { return minWidth_; }
            set { setNotPersistent(ref minWidth_, value); }
        }

        /// <summary>
        /// Kept out of persistence for the same reason as MinWidth; it equals the default height.
        /// </summary>
        [NotPersistent]
        public double MinHeight
        {
            get { return minHeight_; }
            set { setNotPersistent(ref minHeight_, value); }
        }

        /// <summary>
        /// Starts as Collapsed, so the menu item stays hidden until something sets it to Visible.
        /// </summary>
        [NotPersistent]
        public Visibility MenuItemEvkConfigurationVisibility
        {
            get { return menuItemEvkConfigurationVisibility_; }
            set { setNotPersistent(ref menuItemEvkConfigurationVisibility_, value); }
        }

        /// <summary>
        /// Starts as Transparent, so no colour shows until a reading sets one.
        /// </summary>
        [NotPersistent]
        public SolidColorBrush TempIllumColor
        {
            get { return tempIllumColor_; }
            set { setNotPersistent(ref tempIllumColor_, value); }
        }

        /// <summary>
        /// Holds display text, not a number, and reads "N.a." until a value arrives.
        /// </summary>
        [NotPersistent]
        public string TempIllum
        {
            get { return tempIllum_; }
            set { setNotPersistent(ref tempIllum_, value); }
        }

        [NotPersistent]
        public string TempSensor
        {
            get { return tempSensor_; }
            set { setNotPersistent(ref tempSensor_, value); }
        }

        [NotPersistent]
        public string TempGeneric
        {
            get { return tempGeneric_; }
            set { setNotPersistent(ref tempGeneric_, value); }
        }

        /// <summary>
        /// Starts as Transparent, like TempIllumColor.
        /// </summary>
        [NotPersistent]
        public SolidColorBrush FpsProducedColor
        {
            get { return fpsProducedColor_; }
            set { setNotPersistent(ref fpsProducedColor_, value); }
        }

        [NotPersistent]
        public string FpsProduced
        {
            get { return fpsProduced_; }
            set { setNotPersistent(ref fpsProduced_, value); }
        }

        [NotPersistent]
        public string FpsProducedToolTip
        {
            get { return fpsProducedToolTip_; }
            set { setNotPersistent(ref fpsProducedToolTip_, value); }
        }

        [NotPersistent]
        public string FpsReceived
        {
            get { return fpsReceived_; }
            set { setNotPersistent(ref fpsReceived_, value); }
        }

        [NotPersistent]
        public string FwVersion
        {
            get { return fwVersion_; }
            set { setNotPersistent(ref fwVersion_, value); }
        }

        /// <summary>
        /// Starts as an empty string.
        /// </summary>
        [NotPersistent]
        public string SaveBltstreamFilename
        {
            get { return saveBltstreamFilename_; }
            set { setNotPersistent(ref saveBltstreamFilename_, value); }
        }

        /// <summary>
        /// (-1, -1) is the starting value, which lies outside any image coordinate.
        /// </summary>
        [NotPersistent]
        public Point MousePos
        {
            get { return mousePos_; }
            set { setNotPersistent(ref mousePos_, value); }
        }

        // NOT PERSISTENT - END
    }
}
