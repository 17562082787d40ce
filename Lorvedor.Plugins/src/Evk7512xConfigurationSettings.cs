/*
 * Holds the state behind the EVK7512x configuration window as a PluginSettings subclass. Window
 * state, position and size live in SettingPlain objects, and each one is exposed through two
 * properties: a capitalized Persistent one working on the target value, and a lower-case Validated
 * one working on the source value of the same object. Every other property is NotPersistent and
 * passes its own backing field by reference to setNotPersistent. These cover a title, an enabled
 * flag, three visibilities, four temperature texts, twelve opacity and brush pairs for
 * temperature, calibration and error indicators, and a metadata text.
 */
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using Lorvedor.Plugins.Enums;
using LorvedorTofApiExt;
using System;
using System.Windows;
using System.Windows.Media;

namespace Lorvedor.Plugins
{
    public class Evk7512xConfigurationSettings : PluginSettings
    {
        /// <summary>
        /// Starts false by default, so WindowEnabled reports a disabled window until something sets
        /// it true.
        /// </summary>
        bool windowEnabled_;

        /// <summary>
        /// All three start Collapsed, which in WPF also takes the element out of layout rather than
        /// only hiding it.
        /// </summary>
        Visibility visibility1_ = Visibility.Collapsed;
        Visibility visibility2_ = Visibility.Collapsed;
        Visibility visibility3_ = Visibility.Collapsed;

        /// <summary>
        /// Each of the four temperature texts shows N.a. until a value is written through its
        /// Content property; the string is stored as given, with no formatting here.
        /// </summary>
        string tempSensorContent_ = "N.a.";
        string tempIlluminationContent_ = "N.a.";
        string tempTofCcContent_ = "N.a.";
        string tempProcessorContent_ = "N.a.";

        /// <summary>
        /// WPF opacity runs from 0 (transparent) to 1 (opaque), so every indicator starts at 30
        /// percent.
        /// </summary>
        double tempSensorOpacity_ = 0.3;
        double tempIlluminationOpacity_ = 0.3;
        double tempTofCcOpacity_ = 0.3;
        double tempProcessorOpacity_ = 0.3;

        /// <summary>
        /// Calibration indicators use the same 0.3 start as the temperature ones.
        /// </summary>
        double calibFppnOpacity_ = 0.3;
        double calibLensOpacity_ = 0.3;
        double calibWigglingOpacity_ = 0.3;

        /// <summary>
        /// Five error indicators, each starting at 0.3 like the groups above.
        /// </summary>
        double errorIlluminationOpacity_ = 0.3;
        double errorTofCcOpacity_ = 0.3;
        double errorSerdesOpacity_ = 0.3;
        double errorCaptureOpacity_ = 0.3;
        double errorTempOpacity_ = 0.3;

        /// <summary>
        /// Each default is the shared Brushes.Black instance, which WPF freezes, so a new color
        /// needs a new SolidColorBrush assigned through the property rather than a change to Color
        /// on the current brush.
        /// </summary>
        SolidColorBrush tempSensorForeground_ = Brushes.Black;
        SolidColorBrush tempIlluminationForeground_ = Brushes.Black;
        SolidColorBrush tempTofCcForeground_ = Brushes.Black;
        SolidColorBrush tempProcessorForeground_ = Brushes.Black;

        SolidColorBrush calibFppnForeground_ = Brushes.Black;
        SolidColorBrush calibLensForeground_ = Brushes.Black;
        SolidColorBrush calibWigglingForeground_ = Brushes.Black;

        SolidColorBrush errorIlluminationForeground_ = Brushes.Black;
        SolidColorBrush errorTofCcForeground_ = Brushes.Black;
        SolidColorBrush errorSerdesForeground_ = Brushes.Black;
        SolidColorBrush errorCaptureForeground_ = Brushes.Black;
        SolidColorBrush errorTempForeground_ = Brushes.Black;

        /// <summary>
        /// Empty until MetadataText is set.
        /// </summary>
        String metadataText_ = "";

        /// <summary>
        /// C# runs field initializers, including the SettingPlain defaults below, before the base
        /// constructor, so every backing field already holds its default when collectProperties
        /// runs after base.
        /// </summary>
        public Evk7512xConfigurationSettings(MasterSettings masterSettings, LorvedorTofApiSettings lorvedorTofApiSettings, string typeName)
            : base(masterSettings, lorvedorTofApiSettings, typeName)
        {
            collectProperties();
        }

        /// <summary>
        /// The window first opens at (1020, 20), 600 wide and 640 high, until saved values replace
        /// these.
        /// </summary>
        SettingPlain<WindowState> windowState_ = new SettingPlain<WindowState>(WindowState.Normal);
        SettingPlain<double> posX_ = new SettingPlain<double>(1020);
        SettingPlain<double> posY_ = new SettingPlain<double>(20);
        SettingPlain<double> width_ = new SettingPlain<double>(600);
        SettingPlain<double> height_ = new SettingPlain<double>(640);
        /// <summary>
        /// A plain field, not a SettingPlain, so the title has no Persistent and Validated pair and
        /// only changes through WindowTitle.
        /// </summary>
        String windowTitle_ = "EVK7512x Configuration";

        /// <summary>
        /// Property names in each pair differ only in the case of the first letter, so WindowState
        /// reaches targetVal and windowState reaches sourceVal; choosing the wrong one when binding
        /// or reading silently uses the other side.
        /// </summary>
        [Persistent]
        public WindowState WindowState { get { return windowState_.targetVal; } set { windowState_.setTarget(value); } }
        [Validated]
        public WindowState windowState { get { return windowState_.sourceVal; } set { windowState_.setSource(value); } }

        /// <summary>
        /// PosX writes through setTarget and posX through setSource on the same posX_ object; any
        /// link between the two values is kept inside SettingPlain.
        /// </summary>
        [Persistent]
        public double PosX { get { return posX_.targetVal; } set { posX_.setTarget(value); } }
        [Validated]
        public double posX { get { return posX_.sourceVal; } set { posX_.setSource(value); } }

        [Persistent]
        public double PosY { get { return posY_.targetVal; } set { posY_.setTarget(value); } }
        [Validated]
        public double posY { get { return posY_.sourceVal; } set { posY_.setSource(value); } }

        /// <summary>
        /// Width and Height start from 600 and 640 like the position pair above, with the same
        /// target and source split.
        /// </summary>
        [Persistent]
        public double Width { get { return width_.targetVal; } set { width_.setTarget(value); } }
        [Validated]
        public double width { get { return width_.sourceVal; } set { width_.setSource(value); } }

        [Persistent]
        public double Height { get { return height_.targetVal; } set { height_.setTarget(value); } }
        [Validated]
        public double height { get { return height_.sourceVal; } set { height_.setSource(value); } }

        /// <summary>
        /// NotPersistent properties keep their value in a plain field and hand it by reference to
        /// setNotPersistent so the base can assign it; a new property of this kind needs both a
        /// backing field and this ref call.
        /// </summary>
        [NotPersistent]
        public String WindowTitle
        {
            get { return windowTitle_; }
            set { setNotPersistent(ref windowTitle_, value); }
        }

        [NotPersistent]
        public bool WindowEnabled
        {
            get { return windowEnabled_; }
            set { setNotPersistent(ref windowEnabled_, value); }
        }

        /// <summary>
        /// The three visibilities carry only numbers as names; each is set on its own and none
        /// depends on another here.
        /// </summary>
        [NotPersistent]
        public Visibility Visibility1
        {
            get { return visibility1_; }
            set { setNotPersistent(ref visibility1_, value); }
        }

        [NotPersistent]
        public Visibility Visibility2
        {
            get { return visibility2_; }
            set { setNotPersistent(ref visibility2_, value); }
        }

        [NotPersistent]
        public Visibility Visibility3
        {
            get { return visibility3_; }
            set { setNotPersistent(ref visibility3_, value); }
        }

        /// <summary>
        /// Any string is accepted; N.a. is only the starting text.
        /// </summary>
        [NotPersistent]
        public String TempSensorContent
        {
            get { return tempSensorContent_; }
            set { setNotPersistent(ref tempSensorContent_, value); }
        }

        [NotPersistent]
        public String TempIlluminationContent
        {
            get { return tempIlluminationContent_; }
            set { setNotPersistent(ref tempIlluminationContent_, value); }
        }

        [NotPersistent]
        public String TempTofCcContent
        {
            get { return tempTofCcContent_; }
            set { setNotPersistent(ref tempTofCcContent_, value); }
        }

        [NotPersistent]
        public String TempProcessorContent
        {
            get { return tempProcessorContent_; }
            set { setNotPersistent(ref tempProcessorContent_, value); }
        }

        /// <summary>
        /// Each opacity has a foreground brush of the same prefix further down; they are stored
        /// separately, so setting one leaves the other unchanged.
        /// </summary>
        [NotPersistent]
        public double TempSensorOpacity
        {
            get { return tempSensorOpacity_; }
            set { setNotPersistent(ref tempSensorOpacity_, value); }
        }

        [NotPersistent]
        public double TempIlluminationOpacity
        {
            get { return tempIlluminationOpacity_; }
            set { setNotPersistent(ref tempIlluminationOpacity_, value); }
        }

        [NotPersistent]
        public double TempTofCcOpacity
        {
            get { return tempTofCcOpacity_; }
            set { setNotPersistent(ref tempTofCcOpacity_, value); }
        }

        [NotPersistent]
        public double TempProcessorOpacity
        {
            get { return tempProcessorOpacity_; }
            set { setNotPersistent(ref tempProcessorOpacity_, value); }
        }

        /// <summary>
        /// Calibration indicators have an opacity and a brush but, unlike the temperatures, no
        /// content text property.
        /// </summary>
        [NotPersistent]
        public double CalibFppnOpacity
        {
            get { return calibFppnOpacity_; }
            set { setNotPersistent(ref calibFppnOpacity_, value); }
        }

        [NotPersistent]
        public double CalibLensOpacity
        {
            get { return calibLensOpacity_; }
            set { setNotPersistent(ref calibLensOpacity_, value); }
        }

        [NotPersistent]
        public double CalibWigglingOpacity
        {
            get { return calibWigglingOpacity_; }
            set { setNotPersistent(ref calibWigglingOpacity_, value); }
        }

        /// <summary>
        /// The error group follows the same opacity and brush pattern, also without text
        /// properties.
        /// </summary>
        [NotPersistent]
        public double ErrorIlluminationOpacity
        {
            get { return errorIlluminationOpacity_; }
            set { setNotPersistent(ref errorIlluminationOpacity_, value); }
        }

        [NotPersistent]
        public double ErrorTofCcOpacity
        {
            get { return errorTofCcOpacity_; }
            set { setNotPersistent(ref errorTofCcOpacity_, value); }
        }

        [NotPersistent]
        public double ErrorSerdesOpacity
        {
            get { return errorSerdesOpacity_; }
            set { setNotPersistent(ref errorSerdesOpacity_, value); }
        }

        [NotPersistent]
        public double ErrorCaptureOpacity
        {
            get { return errorCaptureOpacity_; }
            set { setNotPersistent(ref errorCaptureOpacity_, value); }
        }

        [NotPersistent]
        public double ErrorTempOpacity
        {
            get { return errorTempOpacity_; }
            set { setNotPersistent(ref errorTempOpacity_, value); }
        }

        /// <summary>
        /// Brushes pair by prefix with the opacities above; for example TempSensorForeground goes
        /// with TempSensorOpacity, both starting as black at 0.3.
        /// </summary>
        [NotPersistent]
        public SolidColorBrush TempSensorForeground
        {
            get { return tempSensorForeground_; }
            set { setNotPersistent(ref tempSensorForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush TempIlluminationForeground
        {
            get { return tempIlluminationForeground_; }
            set { setNotPersistent(ref tempIlluminationForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush TempTofCcForeground
        {
            get { return tempTofCcForeground_; }
            set { setNotPersistent(ref tempTofCcForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush TempProcessorForeground
        {
            get { return tempProcessorForeground_; }
            set { setNotPersistent(ref tempProcessorForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush CalibFppnForeground
        {
            get { return calibFppnForeground_; }
            set { setNotPersistent(ref calibFppnForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush CalibLensForeground
        {
            get { return calibLensForeground_; }
            set { setNotPersistent(ref calibLensForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush CalibWigglingForeground
        {
            get { return calibWigglingForeground_; }
            set { setNotPersistent(ref calibWigglingForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush ErrorIlluminationForeground
        {
            get { return errorIlluminationForeground_; }
            set { setNotPersistent(ref errorIlluminationForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush ErrorTofCcForeground
        {
            get { return errorTofCcForeground_; }
            set { setNotPersistent(ref errorTofCcForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush ErrorSerdesForeground
        {
            get { return errorSerdesForeground_; }
            set { setNotPersistent(ref errorSerdesForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush ErrorCaptureForeground
        {
            get { return errorCaptureForeground_; }
            set { setNotPersistent(ref errorCaptureForeground_, value); }
        }

        [NotPersistent]
        public SolidColorBrush ErrorTempForeground
        {
            get { return errorTempForeground_; }
            set { setNotPersistent(ref errorTempForeground_, value); }
        }

        /// <summary>
        /// MetadataText is the only text here besides the title and the temperature texts, and it
        /// starts empty.
        /// </summary>
        [NotPersistent]
        public String MetadataText
        {
            get { return metadataText_; }
            set { setNotPersistent(ref metadataText_, value); }
        }
    }
}
