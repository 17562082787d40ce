/*
 * Provides a WPF configuration panel for EVK7512x and EVK7502x capture boards. It reads and writes
 * device registers, shows live temperature, calibration and error indicators, and decodes
 * per-frame metadata into text. Once the plugin is loaded, three activities run side by side. A
 * timer polls status registers every two seconds unless paused and updates bound settings
 * properties. A dedicated thread drains a small frame queue filled by the frameArrived event and
 * formats metadata blocks into MetadataText, while UI handlers each perform one register operation
 * per button press or combo box change. Closing unhooks the events, sets a flag the worker thread
 * polls, disposes the timer and joins the thread.
 */
namespace Lorvedor.Plugins
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Lorvedor.PluginFramework;
    using Lorvedor.PluginFramework.Modules;
    using Lorvedor.Settings;
    using SysafenExtensions;
    using LorvedorTofApiExt.Classes;
    using LorvedorTofApiExt.C;
    using LorvedorTofApiExt.StaticClasses;
    using LorvedorTofApiExt.Enums;
    using SysafenExtensions.Graphing;

    /// <summary>
    /// Plugin with configuration features for the EVK7512x capturing board
    /// </summary>
    public partial class Evk7512xConfiguration : Plugin
    {
        /// <summary>
        /// Menu bar built in plugin_Loaded with tool, configuration, frame mode and program mode
        /// entries, then added to gridAll.
        /// </summary>
        private PluginMenu menu_;
        /// <summary>
        /// Timer that calls tick every 2000 ms; it is disposed when periodic reads are paused or
        /// the plugin closes, and replaced by a new timer when reads resume.
        /// </summary>
        private Timer logTimer_;
        /// <summary>
        /// Hands frames from the frameArrived event to the worker thread. The handler stops adding
        /// once five frames are waiting, so the backlog stays bounded.
        /// </summary>
        private ConcurrentQueue<Frame> queue_;
        /// <summary>
        /// Worker thread running queueRunFunction; plugin_Closing joins it after setting closing_.
        /// </summary>
        private Thread thread_;
        /// <summary>
        /// Set once in plugin_Closing. The worker checks it before each wait, each channel and each
        /// metadata item, and returns as soon as it sees true, which is what lets Join finish.
        /// </summary>
        private bool closing_;

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lorvedorTofApi">The API of the connected device</param>
        /// <param name="pluginHost">A reference to the object representing the plugin host</param>
        /// <param name="dicParent">The configuration of the plugin host</param>
        public Evk7512xConfiguration(LorvedorTofApiExt.LorvedorTofApi lorvedorTofApi, IPluginHost pluginHost, Dictionary<string, object> dicParent)
                : base(lorvedorTofApi, pluginHost)
        {
            // Init GUI
            this.InitializeComponent();

            // Init base class
            base.pluginSettings = new Evk7512xConfigurationSettings(pluginHost.masterSettings, lorvedorTofApi.settings, this.GetType().Name);

            // Init settings
            Dictionary<string, object> fromFile = MasterSettings.loadFromAppData(this.GetType());
            // Settings stored in the application data folder for this plugin type are combined
            // with the host dictionary through addOrReplace before init. The base-class settings
            // object must already exist at this point because pluginSettings casts it.
            pluginSettings.init(fromFile.addOrReplace(dicParent));
            // Assigned after init, so this title is used whatever the loaded dictionaries held.
            pluginSettings.WindowTitle = "EVK7512x Configuration";

            // Init own plugin
            this.DataContext = pluginSettings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets this plugin's settings object
        /// </summary>
        public new Evk7512xConfigurationSettings pluginSettings
        {
            // The constructor always stores an Evk7512xConfigurationSettings in the base field, so
            // this cast holds once construction has run.
            get { return (Evk7512xConfigurationSettings)base.pluginSettings; }
        }

        #endregion

        #region Interface with host

        /// <summary>
        /// Called after the plugin is loaded
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="e">Descriptor of the event</param>
        protected override void plugin_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the plugin menu from the API and host references held by the base class.
            this.menu_ = new PluginMenu(this.lorvedorTofApi_, this.pluginHost_);
            this.menu_.addMenuItemTools();
            this.menu_.addConfiguration();
            this.menu_.addMenuItemFrameModes();
            this.menu_.addMenuItemProgramModeIndicator();
            this.gridAll.Children.Add(this.menu_);

            // The first tick comes 2000 ms after load and then every 2000 ms, on a thread-pool
            // thread rather than the UI thread.
            this.logTimer_ = new Timer(tick, null, 2000, 2000);

            // The queue is created before the worker starts and before frameArrived is hooked,
            // because queueRunFunction and frameArrivedHandler both use queue_ without a null
            // check.
            this.queue_ = new ConcurrentQueue<Frame>();
            this.thread_ = new Thread(queueRunFunction);
            this.thread_.Name = "ZalrorelQueue";
            // The thread is not marked as a background thread, so it ends only when plugin_Closing
            // sets closing_ and joins it.
            this.thread_.Start();
            // An empty text clears any earlier status message and restarts the fade animation.
            signal("");

            // The setting and frame hooks come last, after the queue and thread exist, so the
            // first event of either kind finds everything in place.
            this.lorvedorTofApi_.hookSettingChanged(lorvedorTofApiSettingChangedHandler);
            // Each arriving frame only passes through frameArrivedHandler, which queues it; no
            // decoding runs on the event's thread.
            this.lorvedorTofApi_.frameArrived += frameArrivedHandler;
        }

        /// <summary>
        /// Called when Plugin is closing.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e"><see cref="CancelEventArgs"/> instance containing the event data.</param>
        protected override void plugin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unhooking first stops new frames from reaching the queue and stops setting events
            // from touching pluginSettings while shutdown continues.
            this.lorvedorTofApi_.unhookSettingChanged(lorvedorTofApiSettingChangedHandler);
            this.lorvedorTofApi_.frameArrived -= frameArrivedHandler;

            // The worker exits only by seeing this flag, so it has to be set before Join;
            // otherwise Join would wait forever.
            this.closing_ = true;
            // Disposing stops further scheduled ticks; a tick that is already running may still
            // finish.
            this.logTimer_.Dispose();
            // Blocks until queueRunFunction returns. An idle worker checks the flag every 50 ms,
            // so the wait is short unless a frame is being decoded.
            this.thread_.Join();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles changes in device settings
        /// </summary>
        /// <param name="key">Setting name</param>
        /// <param name="value">Setting value</param>
        public void lorvedorTofApiSettingChangedHandler(string key, object value)
        {
            // Only SequentialNr and DeviceType changes matter; every other key leaves the window
            // untouched. The device type then picks one of three layouts: Evk7512x, Evk7502x, or
            // any other device.
            if (key == nameof(this.lorvedorTofApi_.settings.SequentialNr) || key == nameof(this.lorvedorTofApi_.settings.DeviceType))
            {
                // For Evk7512x the window is enabled; the row flags change only inside the serial
                // range checked below.
                if (this.lorvedorTofApi_.settings.DeviceType == (int)CaptureBoardDeviceType.Evk7512x)
                {
                    this.pluginSettings.WindowEnabled = true;

                    // Only an Evk7512x with SequentialNr from 30001 to 59998 shows the old
                    // gain row. For any other Evk7512x the three visibility flags keep their last
                    // values.
                    if (this.lorvedorTofApi_.settings.DeviceType == (int)CaptureBoardDeviceType.Evk7512x && this.lorvedorTofApi_.settings.SequentialNr > 30000 && this.lorvedorTofApi_.settings.SequentialNr < 59999)
                    {
                        this.pluginSettings.Visibility1 = Visibility.Visible;
                        this.pluginSettings.Visibility2 = Visibility.Collapsed;
                        this.pluginSettings.Visibility3 = Visibility.Collapsed;
                    }
                }
                else if (this.lorvedorTofApi_.settings.DeviceType == (int)CaptureBoardDeviceType.Evk7502x)
                {
                    // Evk7502x hides the old gain row and shows the newer gain row and the binning
                    // row. These flags decide which gain and binning reads bttnGetAll_Click
                    // performs.
                    this.pluginSettings.WindowEnabled = true;
                    this.pluginSettings.Visibility1 = Visibility.Collapsed;
                    this.pluginSettings.Visibility2 = Visibility.Visible;
                    this.pluginSettings.Visibility3 = Visibility.Visible;
                }
                else
                {
                    // Any other device disables the window, hides all three rows and resets every
                    // indicator to the dim "N.a." look. tick skips these device types, so these
                    // values stay until the device type changes again.
                    this.pluginSettings.WindowEnabled = false;
                    this.pluginSettings.Visibility1 = Visibility.Collapsed;
                    this.pluginSettings.Visibility2 = Visibility.Collapsed;
                    this.pluginSettings.Visibility3 = Visibility.Collapsed;

                    // The chained assignment gives all four temperature labels the same text in
                    // one statement.
                    this.pluginSettings.TempSensorContent = this.pluginSettings.TempIlluminationContent = this.pluginSettings.TempTofCcContent = this.pluginSettings.TempProcessorContent = "N.a.";
                    // 0.3 opacity is the dimmed look used throughout the plugin for unavailable or
                    // inactive indicators; 1.0 marks an active one.
                    this.pluginSettings.TempSensorOpacity = this.pluginSettings.TempIlluminationOpacity = this.pluginSettings.TempTofCcOpacity = this.pluginSettings.TempProcessorOpacity = 0.3;
                    this.pluginSettings.TempSensorForeground = this.pluginSettings.TempIlluminationForeground = this.pluginSettings.TempTofCcForeground = this.pluginSettings.TempProcessorForeground = Brushes.Black;

                    // Calibration indicators get the same black, dimmed look that tick uses when a
                    // calibration register cannot be read.
                    this.pluginSettings.CalibWigglingForeground = this.pluginSettings.CalibLensForeground = this.pluginSettings.CalibFppnForeground = Brushes.Black;
                    this.pluginSettings.CalibWigglingOpacity = this.pluginSettings.CalibLensOpacity = this.pluginSettings.CalibFppnOpacity = 0.3;

                    // Error indicators are reset the same way tick resets them when a status
                    // register cannot be read.
                    this.pluginSettings.ErrorIlluminationForeground = this.pluginSettings.ErrorTofCcForeground = this.pluginSettings.ErrorSerdesForeground = this.pluginSettings.ErrorCaptureForeground = this.pluginSettings.ErrorTempForeground = Brushes.Black;
                    this.pluginSettings.ErrorIlluminationOpacity = this.pluginSettings.ErrorTofCcOpacity = this.pluginSettings.ErrorSerdesOpacity = this.pluginSettings.ErrorCaptureOpacity = this.pluginSettings.ErrorTempOpacity = 0.3;
                }
            }
        }

        /// <summary>
        /// Called when a new frame is arrived.
        /// </summary>
        /// <param name="frame">The received frame.</param>
        public void frameArrivedHandler(Frame frame)
        {
            // New frames are dropped while five are waiting, so decoding never falls far behind
            // the stream. For example, with five frames queued a sixth is ignored, and the next
            // frame is accepted only after the worker dequeues one.
            if (this.queue_.Count < 5)
                this.queue_.Enqueue(frame);
        }

        /// <summary>
        /// Worker loop that waits for a frame, decodes the metadata blocks of every channel into
        /// fixed-width text columns, appends labels and raw dumps, and publishes the result to
        /// pluginSettings.MetadataText. Frames are handled in arrival order until closing_ is seen.
        /// </summary>
        private void queueRunFunction()
        {
            while (true)
            {
                if (closing_) return;

                Frame frame;
                // Polls the queue every 50 ms instead of blocking, so the closing flag is noticed
                // within about one sleep period.
                while (true)
                {
                    if (closing_) return;
                    if (this.queue_.TryDequeue(out frame)) break;
                    Thread.Sleep(50);
                }

                // One builder per output row. Each of the 32 rows gets one value column per
                // channel that carries the block, then a trailing label.
                StringBuilder[] metadata1Rows = new StringBuilder[32];
                bool metadata1Found = false;
                for (int i = 0; i < metadata1Rows.Length; i++) metadata1Rows[i] = new StringBuilder();

                // 75 rows: 11 decoded fields followed by 64 delay-line values.
                StringBuilder[] metadata2Rows = new StringBuilder[75];
                bool metadata2Found = false;
                // Collects hex dumps of two other metadata ids; they are appended after the
                // decoded tables.
                StringBuilder rawDumps = new StringBuilder();
                for (int i = 0; i < metadata2Rows.Length; i++) metadata2Rows[i] = new StringBuilder();

                // The channel index i also fixes the column boundary: after channel i's values,
                // each row is padded to (i + 1) * 15 characters.
                for (int i = 0; i < frame.channelsCount; i++)
                {
                    if (closing_) return;
                    foreach (var item in frame.channels[i].metadata)
                    {
                        if (closing_) return;
                        // Copies the payload into a byte array so BitConverter can read 16-bit
                        // words from it.
                        byte[] data = item.data.ToArray();

                        // Compares the id as a signed int with the first block's id. The block has
                        // to carry at least 94 bytes, that is 47 words, for the word reads below.
                        if ((int)item.id == -1491027706) //0xA720B906
                        {
                            metadata1Found = true;
                            //The data is received as little endian 16 bit numbers
                            //The first 12 bits of the 16 bits is the content, the 4 last bits are 0
                            byte[] content = new byte[47];
                            // Each word is shifted right by 4 and then cast to byte, which keeps
                            // only the low 8 of the 12 bits. For example, word 0x0AB0 becomes
                            // 0xAB, and word 0x1230 becomes 0x123 and then 0x23.
                            for (int j = 0; j < 47; j++) content[j] = (byte)(BitConverter.ToUInt16(data, j * 2) >> 4);

                            // Two-byte fields are high byte first: content[0] = 0x12 and content[1] =
                            // 0x34 print as 4660.
                            metadata1Rows[0].Append((content[0] << 8) | content[1]);
                            // Single-byte fields print as a decimal number; 0xAB prints as 171.
                            metadata1Rows[1].Append(content[2]);
                            metadata1Rows[2].Append((content[3] << 8) | content[4]);
                            // Two 3-bit fields from one byte: content[5] = 0x1D, binary 11101,
                            // prints as "3, 5".
                            metadata1Rows[3].Append((content[5] >> 3) & 7).Append(", ").Append((content[5]) & 7);
                            metadata1Rows[4].Append(content[6]);
                            metadata1Rows[5].Append(content[7]);
                            metadata1Rows[6].Append(content[8]);
                            metadata1Rows[7].Append(content[9]);
                            // Bit 6, a 5-bit field in bits 1 to 5, and bit 0. For example,
                            // content[10] = 0x4B, binary 1001011, prints as "1, 5, 1".
                            metadata1Rows[8].Append((content[10] >> 6) & 1).Append(", ").Append((content[10] >> 1) & 31).Append(", ").Append(content[10] & 1);
                            // Flags at bits 6, 5, 3 and 2, then a 2-bit value in bits 0 and 1; bit
                            // 4 is not printed.
                            metadata1Rows[9].Append((content[11] >> 6) & 1).Append(", ").Append((content[11] >> 5) & 1).Append(", ").Append((content[11] >> 3) & 1).Append(", ").Append((content[11] >> 2) & 1).Append(", ").Append(content[11] & 3);
                            // Two 2-bit fields at bits 6–7 and 4–5, then a 3-bit field in bits 0
                            // to 2; bit 3 is not printed.
                            metadata1Rows[10].Append((content[12] >> 6) & 3).Append(", ").Append((content[12] >> 4) & 3).Append(", ").Append(content[12] & 7);
                            metadata1Rows[11].Append((content[13] << 8) | content[14]);
                            metadata1Rows[12].Append((content[15] << 8) | content[16]);
                            // The third value takes the low nibble of content[17] and the top two
                            // bits of content[18], so this field spans two metadata words.
                            metadata1Rows[13].Append((content[17] >> 5) & 7).Append(", ").Append((content[17] >> 4) & 1).Append(", ").Append(((content[17] & 15) << 2) | ((content[18] >> 6) & 3));
                            // The top two bits of content[18] went to the row above. What remains
                            // is a 4-bit field in bits 2 to 5 and a 2-bit field in bits 0 and 1.
                            metadata1Rows[14].Append((content[18] >> 2) & 15).Append(", ").Append(content[18] & 3);
                            metadata1Rows[15].Append((content[19] << 8) | content[20]);
                            metadata1Rows[16].Append(content[21]);
                            metadata1Rows[17].Append(content[22]);
                            metadata1Rows[18].Append(content[23]);
                            metadata1Rows[19].Append(content[24]);
                            // 3-bit fields at bits 4 to 6 and 1 to 3, then bit 0; bit 7 is not
                            // printed.
                            metadata1Rows[20].Append((content[25] >> 4) & 7).Append(", ").Append((content[25] >> 1) & 7).Append(", ").Append(content[25] & 1);
                            // Flags at bits 7, 6 and 4, then a 4-bit field in bits 0 to 3; bit 5
                            // is not printed.
                            metadata1Rows[21].Append((content[26] >> 7) & 1).Append(", ").Append((content[26] >> 6) & 1).Append(", ").Append((content[26] >> 4) & 1).Append(", ").Append((content[26]) & 15);
                            // Rows 22 to 31 are ten consecutive two-byte fields taken from
                            // content[27] through content[46].
                            metadata1Rows[22].Append((content[27] << 8) | content[28]);
                            metadata1Rows[23].Append((content[29] << 8) | content[30]);
                            metadata1Rows[24].Append((content[31] << 8) | content[32]);
                            metadata1Rows[25].Append((content[33] << 8) | content[34]);
                            metadata1Rows[26].Append((content[35] << 8) | content[36]);
                            metadata1Rows[27].Append((content[37] << 8) | content[38]);
                            metadata1Rows[28].Append((content[39] << 8) | content[40]);
                            metadata1Rows[29].Append((content[41] << 8) | content[42]);
                            metadata1Rows[30].Append((content[43] << 8) | content[44]);
                            metadata1Rows[31].Append((content[45] << 8) | content[46]);

                            // Pads every row of this block to (i + 1) * 15 characters. When both
                            // channels carry the block, channel 0's values fill the first 15
                            // columns and channel 1's end at column 30.
                            for (int j = 0; j < metadata1Rows.Length; j++) metadata1Rows[j].Append(' ', (i + 1) * 15 - metadata1Rows[j].Length);
                        }

                        // Second block: 20 fields from words 0 to 19 with the same shift and byte
                        // cast, then 64 delay-line words from words 20 to 83. At least 168 bytes
                        // are read.
                        if ((int)item.id == -1491027705) //0xA720B907
                        {
                            metadata2Found = true;
                            //The data is received as little endian 16 bit numbers
                            //The first 12 bits of the 16 bits is the content, the 4 last bits are 0
                            byte[] content = new byte[20];
                            for (int j = 0; j < 20; j++) content[j] = (byte)(BitConverter.ToUInt16(data, j * 2) >> 4);
                            ushort[] delayLine = new ushort[64];
                            // Delay-line words are kept as full 16-bit values, without the 4-bit
                            // shift that the fields get.
                            for (int j = 20; j < 84; j++) delayLine[j - 20] = BitConverter.ToUInt16(data, j * 2);

                            // Row 0 is a two-byte field, high byte first, as in the first block.
                            metadata2Rows[0].Append((content[0] << 8) | content[1]);
                            // 21-bit count from the low 5 bits of content[2] and the next two bytes:
                            // 0x01, 0x02, 0x03 gives 0x010203 = 66051.
                            metadata2Rows[1].Append(((content[2] & 0x1F) << 16) | (content[3] << 8) | content[4]);
                            // Same 21-bit layout as the row above, taken from content[5] to
                            // content[7].
                            metadata2Rows[2].Append(((content[5] & 0x1F) << 16) | (content[6] << 8) | content[7]);
                            // Three bytes carry two 12-bit values: content[8] = 0xAB, content[9] =
                            // 0xCD and content[10] = 0xEF give 0xABC = 2748 on this row and 0xDEF =
                            // 3567 on the next.
                            metadata2Rows[3].Append((content[8] << 4) | ((content[9] & 0xF0) >> 4));
                            metadata2Rows[4].Append(((content[9] & 0x0F) << 8) | content[10]);
                            // Rows 5 to 10 repeat the split of three bytes into two 12-bit values,
                            // for content[11..13], content[14..16] and content[17..19].
                            metadata2Rows[5].Append((content[11] << 4) | ((content[12] & 0xF0) >> 4));
                            metadata2Rows[6].Append(((content[12] & 0x0F) << 8) | content[13]);
                            metadata2Rows[7].Append((content[14] << 4) | ((content[15] & 0xF0) >> 4));
                            metadata2Rows[8].Append(((content[15] & 0x0F) << 8) | content[16]);
                            metadata2Rows[9].Append((content[17] << 4) | ((content[18] & 0xF0) >> 4));
                            metadata2Rows[10].Append(((content[18] & 0x0F) << 8) | content[19]);

                            // Delay-line value j goes to row 11 + j, so rows 11 to 74 hold pixels
                            // 0 to 63 in the order labelled below.
                            for (int j = 0; j < 64; j++) metadata2Rows[11 + j].Append(delayLine[j]);

                            // Math.Max(0, ...) keeps the pad count from going negative. For
                            // example, a row already 33 characters long at i = 1, where the
                            // boundary is 30, gets no padding.
                            for (int j = 0; j < metadata2Rows.Length; j++) metadata2Rows[j].Append(' ', Math.Max(0, (i + 1) * 15 - metadata2Rows[j].Length));
                        }

                        // These two ids are not decoded. Each one is dumped as raw words under a
                        // header that names the id and the channel.
                        if ((int)item.id == -1491027703 || (int)item.id == -1491027704) //0xA720B909 or 0xA720B908
                        {
                            rawDumps.Append(Utils.nl).Append(item.id).Append(" ch").Append(i).Append(':').Append(Utils.nl);
                            // Prints each little-endian word as lowercase hex with at least three
                            // digits: 0x0AB0 prints as ab0 and 0x0005 as 005. For an odd length
                            // the last single byte is skipped, because j stops before it.
                            for (int j = 0; j < data.Length - 1; j += 2) rawDumps.Append(BitConverter.ToUInt16(data, j).ToString("x3")).Append(' ');
                            rawDumps.Append(Utils.nl);
                        }
                    }
                }

                //Annotate labels for MetaData1
                metadata1Rows[0].Append("diagnostics");
                // Labels come after the padded value columns, so each row reads as one value per
                // channel followed by the field name. The label order has to match the decoding
                // order above row for row.
                metadata1Rows[1].Append("magic_number");
                metadata1Rows[2].Append("frame_number");
                metadata1Rows[3].Append("phase_number, read_out_number");
                metadata1Rows[4].Append("test_row_y1");
                metadata1Rows[5].Append("test_row_x1");
                metadata1Rows[6].Append("test_row_y2");
                metadata1Rows[7].Append("test_row_x2");
                // The three names here match the three values decoded for row 8; rows with several
                // values list one name per value in the same order.
                metadata1Rows[8].Append("en_prog_delay, prog_delay, frame_table");
                metadata1Rows[9].Append("tx_en_test_adc, tx_en_test_row, tx_2nd_metadata_on, tx_1st_metadata_on, reserved");
                metadata1Rows[10].Append("tx_flip_mirror, tx_quiet_define, tx_phase_count");
                metadata1Rows[11].Append("tx_frame_idle_0");
                metadata1Rows[12].Append("tx_frame_idle_1");
                metadata1Rows[13].Append("tx_mod_duty_cycle, tx_pll1_low_freq, tx_pll1_mode");
                metadata1Rows[14].Append("tx_ism_mode, tx_trigger_mode");
                metadata1Rows[15].Append("tx_frame_count");
                metadata1Rows[16].Append("tx_y_start");
                metadata1Rows[17].Append("tx_x_start");
                metadata1Rows[18].Append("tx_roi_y_size");
                metadata1Rows[19].Append("tx_roi_x_size");
                metadata1Rows[20].Append("tx_py_nb_read, tx_py_output_mode, tx_py_dmix_static_on");
                metadata1Rows[21].Append("tx_py_dmix_disable, tx_py_cp_quiet, tx_py_led_enable, tx_py_phase_shift");
                metadata1Rows[22].Append("tx_py_tint_0");
                metadata1Rows[23].Append("tx_py_tint_1");
                metadata1Rows[24].Append("tx_py_tpreheat");
                metadata1Rows[25].Append("tx_py_tpremix");
                metadata1Rows[26].Append("tx_py_tpidle");
                metadata1Rows[27].Append("tx_py_tsetup");
                metadata1Rows[28].Append("user0");
                metadata1Rows[29].Append("user1");
                metadata1Rows[30].Append("user2");
                metadata1Rows[31].Append("user3");

                //Annotate labels for MetaData2
                metadata2Rows[0].Append("btx_diagnostics");
                // Rows 1 and 2 hold the two 21-bit counts, and rows 3 to 10 the eight 12-bit test
                // pixel values, in the order they were decoded.
                metadata2Rows[1].Append("nr_pixels_above");
                metadata2Rows[2].Append("nr_pixels_below");
                metadata2Rows[3].Append("test_pixel_1ch0");
                metadata2Rows[4].Append("test_pixel_1ch1");
                metadata2Rows[5].Append("test_pixel_1ch2");
                metadata2Rows[6].Append("test_pixel_1ch3");
                metadata2Rows[7].Append("test_pixel_2ch0");
                metadata2Rows[8].Append("test_pixel_2ch1");
                metadata2Rows[9].Append("test_pixel_2ch2");
                metadata2Rows[10].Append("test_pixel_2ch3");
                // Labels rows 11 to 74 as delay_line_pixel0 through delay_line_pixel63.
                for (int i = 0; i < 64; i++) metadata2Rows[11 + i].Append("delay_line_pixel").Append(i);

                // The published text is the first table or a not-present line, then the second
                // table or its line, then the raw dumps.
                StringBuilder metadataText = new StringBuilder();

                // A table appears only if at least one channel carried that block; otherwise one
                // not-present line replaces all of its rows.
                if (metadata1Found)
                {
                    metadataText.Append("Metadata 1:").Append(Utils.nl);
                    for (int i = 0; i < metadata1Rows.Length; i++)
                        metadataText.Append(metadata1Rows[i].ToString()).Append(Utils.nl);
                }
                else
                    metadataText.Append("Metadata 1 not present").Append(Utils.nl);

                if (metadata2Found)
                {
                    // A blank line separates the two tables.
                    metadataText.Append(Utils.nl).Append("Metadata 2:").Append(Utils.nl);
                    for (int i = 0; i < metadata2Rows.Length; i++)
                        metadataText.Append(metadata2Rows[i].ToString()).Append(Utils.nl);
                }
                else
                    metadataText.Append("Metadata 2 not present").Append(Utils.nl);

                // Raw dumps are appended even when both blocks are missing, but the check below
                // then discards the whole text.
                metadataText.Append(rawDumps.ToString());

                // The non-short-circuit | on two bools gives the same result as ||. A frame with
                // neither block clears the panel, so a stream without metadata shows nothing.
                if (metadata1Found | metadata2Found)
                    pluginSettings.MetadataText = metadataText.ToString();
                else
                    pluginSettings.MetadataText = "";
            }
        }

        /// <summary>
        /// Copies the current metadata text. The true argument keeps the text on the clipboard
        /// after the application exits.
        /// </summary>
        private void bttnCopyMetadata_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetDataObject(pluginSettings.MetadataText, true);
        }

        /// <summary>
        /// Timer callback. It does nothing unless the device is Evk7512x or Evk7502x and connected;
        /// in that case the indicators keep their last values. Otherwise all registers are read
        /// first, each in its own try so one failed read affects only its own indicator, and the
        /// indicators are then set from the results.
        /// </summary>
        private void tick(object state)
        {
            if ((this.lorvedorTofApi_.settings.DeviceType == (int)CaptureBoardDeviceType.Evk7512x || this.lorvedorTofApi_.settings.DeviceType == (int)CaptureBoardDeviceType.Evk7502x) && this.lorvedorTofApi_.isConnected)
            {
                // Each error string stays null on success and holds the exception message on
                // failure. The display code tests these strings rather than the registers.
                string errorSensor = null;
                string errorIllumination = null;
                string errorTofCc = null;
                string errorProcessor = null;
                string errorCalibStatus1 = null;
                string errorCalibStatus2 = null;
                string errorImgProcConfig = null;
                string errorImageDataFormat = null;
                string errorStatus = null;
                string errorStatus2 = null;
                Register mainBoardTemp = null;
                Register ledBoardTemp = null;
                Register baseBoardTemp = null;
                Register processorStatus = null;
                Register calibStatus = null;
                Register calibStatus2 = null;
                Register imgProcConfig = null;
                Register imageDataFormat = null;
                Register regStatus = null;
                Register regStatus2 = null;

                //Sensor (LVDS) temperature
                try { mainBoardTemp = this.lorvedorTofApi_.readRegister("MainBoardTemp"); }
                catch (Exception e) { errorSensor = e.Message; }

                //Illumination temperature
                try { ledBoardTemp = this.lorvedorTofApi_.readRegister("LedBoardTemp"); }
                catch (Exception e) { errorIllumination = e.Message; }

                //TofCC temperature
                try { baseBoardTemp = this.lorvedorTofApi_.readRegister("BaseBoardTemp"); }
                catch (Exception e) { errorTofCc = e.Message; }

                //Processor temperature
                try { processorStatus = this.lorvedorTofApi_.readRegister("ProcessorStatus"); }
                catch (Exception e) { errorProcessor = e.Message; }

                //Calibration status
                try { calibStatus = this.lorvedorTofApi_.readRegister("CalibStatus"); }
                catch (Exception e) { errorCalibStatus1 = e.Message; }

                //Calibration status 2
                try { calibStatus2 = this.lorvedorTofApi_.readRegister("CalibStatus2"); }
                catch (Exception e) { errorCalibStatus2 = e.Message; }

                //Image processing configuration
                try { imgProcConfig = this.lorvedorTofApi_.readRegister("ImgProcConfig"); }
                catch (Exception e) { errorImgProcConfig = e.Message; }

                //Aggregate binning factor to determine what lens table to use
                try { imageDataFormat = this.lorvedorTofApi_.readRegister("ImageDataFormat"); }
                catch (Exception e) { errorImageDataFormat = e.Message; }

                //Error status
                try { regStatus = this.lorvedorTofApi_.readRegister("3: Status"); }
                catch (Exception e) { errorStatus = e.Message; }

                //Error status 2
                try { regStatus2 = this.lorvedorTofApi_.readRegister("254: Status2"); }
                catch (Exception e) { errorStatus2 = e.Message; }

                //Sensor (LVDS) temperature
                if (errorSensor == null)
                {
                    // A reading of exactly -0.01 is shown as "N.a." in the dimmed style; any other
                    // value is shown in both Celsius and Fahrenheit.
                    if (mainBoardTemp.firstAndOnlyField == -0.01)
                    {
                        this.pluginSettings.TempSensorContent = "N.a.";
                        this.pluginSettings.TempSensorOpacity = 0.3;
                        this.pluginSettings.TempSensorForeground = Brushes.Black;
                    }
                    else
                    {
                        // Fahrenheit is 1.8 * C + 32, both with one decimal: 25.0 shows as "25.0°C
                        // (77.0°F)". The text turns red at 80.0 or above.
                        this.pluginSettings.TempSensorContent = mainBoardTemp.firstAndOnlyField.ToString("F1") + "°C  (" + (1.8 * mainBoardTemp.firstAndOnlyField + 32).ToString("F1") + "°F)";
                        this.pluginSettings.TempSensorOpacity = 1.0;
                        if (mainBoardTemp.firstAndOnlyField >= 80.0)
                            this.pluginSettings.TempSensorForeground = Brushes.Red;
                        else
                            this.pluginSettings.TempSensorForeground = Brushes.Black;
                    }
                }
                else
                {
                    // A failed read puts the exception message into the label itself, dimmed.
                    this.pluginSettings.TempSensorContent = errorSensor;
                    this.pluginSettings.TempSensorOpacity = 0.3;
                    this.pluginSettings.TempSensorForeground = Brushes.Black;
                }

                //Illumination temperature
                if (errorIllumination == null)
                {
                    // Same rules as the sensor temperature: -0.01 means "N.a.", and 80.0 or above
                    // turns red.
                    if (ledBoardTemp.firstAndOnlyField == -0.01)
                    {
                        this.pluginSettings.TempIlluminationContent = "N.a.";
                        this.pluginSettings.TempIlluminationOpacity = 0.3;
                        this.pluginSettings.TempIlluminationForeground = Brushes.Black;
                    }
                    else
                    {
                        this.pluginSettings.TempIlluminationContent = ledBoardTemp.firstAndOnlyField.ToString("F1") + "°C  (" + (1.8 * ledBoardTemp.firstAndOnlyField + 32).ToString("F1") + "°F)";
                        this.pluginSettings.TempIlluminationOpacity = 1.0;
                        if (ledBoardTemp.firstAndOnlyField >= 80.0)
                            this.pluginSettings.TempIlluminationForeground = Brushes.Red;
                        else
                            this.pluginSettings.TempIlluminationForeground = Brushes.Black;
                    }
                }
                else
                {
                    this.pluginSettings.TempIlluminationContent = errorIllumination;
                    this.pluginSettings.TempIlluminationOpacity = 0.3;
                    this.pluginSettings.TempIlluminationForeground = Brushes.Black;
                }

                //TofCC temperature
                if (errorTofCc == null)
                {
                    // Same rules again, for the TofCC temperature.
                    if (baseBoardTemp.firstAndOnlyField == -0.01)
                    {
                        this.pluginSettings.TempTofCcContent = "N.a.";
                        this.pluginSettings.TempTofCcOpacity = 0.3;
                        this.pluginSettings.TempTofCcForeground = Brushes.Black;
                    }
                    else
                    {
                        this.pluginSettings.TempTofCcContent = baseBoardTemp.firstAndOnlyField.ToString("F1") + "°C  (" + (1.8 * baseBoardTemp.firstAndOnlyField + 32).ToString("F1") + "°F)";
                        this.pluginSettings.TempTofCcOpacity = 1.0;
                        if (baseBoardTemp.firstAndOnlyField >= 80.0)
                            this.pluginSettings.TempTofCcForeground = Brushes.Red;
                        else
                            this.pluginSettings.TempTofCcForeground = Brushes.Black;
                    }
                }
                else
                {
                    this.pluginSettings.TempTofCcContent = errorTofCc;
                    this.pluginSettings.TempTofCcOpacity = 0.3;
                    this.pluginSettings.TempTofCcForeground = Brushes.Black;
                }

                //Processor temperature
                if (errorProcessor == null)
                {
                    // The processor value is a named field of ProcessorStatus. Here 255, rather
                    // than -0.01, marks an unavailable reading.
                    if (processorStatus["Temperature [°C]"] == 255)
                    {
                        this.pluginSettings.TempProcessorContent = "N.a.";
                        this.pluginSettings.TempProcessorOpacity = 0.3;
                        this.pluginSettings.TempProcessorForeground = Brushes.Black;
                    }
                    else
                    {
                        // Same formatting and red threshold as the board temperatures.
                        this.pluginSettings.TempProcessorContent = processorStatus["Temperature [°C]"].ToString("F1") + "°C  (" + (1.8 * processorStatus["Temperature [°C]"] + 32).ToString("F1") + "°F)";
                        this.pluginSettings.TempProcessorOpacity = 1.0;
                        if (processorStatus["Temperature [°C]"] >= 80.0)
                            this.pluginSettings.TempProcessorForeground = Brushes.Red;
                        else
                            this.pluginSettings.TempProcessorForeground = Brushes.Black;
                    }
                }
                else
                {
                    this.pluginSettings.TempProcessorContent = errorProcessor;
                    this.pluginSettings.TempProcessorOpacity = 0.3;
                    this.pluginSettings.TempProcessorForeground = Brushes.Black;
                }

                //Calibration
                if (errorCalibStatus1 == null)
                {
                    // All four calibration-related reads must succeed. If any of them failed, all
                    // three calibration indicators fall back to dim black.
                    if (errorCalibStatus2 == null)
                    {
                        if (errorImgProcConfig == null)
                        {
                            // With every read available, each of FPPN, lens and wiggling is dim
                            // black while its feature is off; when it is on, a status bit chooses
                            // red or forest green at full opacity.
                            if (errorImageDataFormat == null)
                            {
                                //FPPN
                                if ((imgProcConfig.rawValue & 0x80) == 0x00)
                                {
                                    // FPPN is off while bit 7 (0x80) of ImgProcConfig is clear.
                                    // When it is on, bit 12 (0x1000) of CalibStatus selects red,
                                    // otherwise forest green.
                                    this.pluginSettings.CalibFppnForeground = Brushes.Black;
                                    this.pluginSettings.CalibFppnOpacity = 0.3;
                                }
                                else
                                {
                                    if ((calibStatus.rawValue & 0x1000) != 0)
                                    {
                                        this.pluginSettings.CalibFppnForeground = Brushes.Red;
                                        this.pluginSettings.CalibFppnOpacity = 1.0;
                                    }
                                    else
                                    {
                                        this.pluginSettings.CalibFppnForeground = Brushes.ForestGreen;
                                        this.pluginSettings.CalibFppnOpacity = 1.0;
                                    }
                                }

                                //ILUT
                                ulong aggregatedBinningFactor = imageDataFormat.rawValue >> 3;
                                // Bits 3 to 10 of ImageDataFormat form the factor. For example,
                                // raw 0x20 gives 0x20 >> 3 = 4, one of the four factors 3, 4, 9
                                // and 10 that make the lens indicator active.
                                aggregatedBinningFactor &= 0xFF;
                                //Bins 3 and 4 require ILUT, 9 and 10 can be detected in lens calibration status
                                if ((aggregatedBinningFactor != 3) && (aggregatedBinningFactor != 4) && (aggregatedBinningFactor != 9) && (aggregatedBinningFactor != 10))
                                {
                                    // Other factors leave the lens indicator dim black. For the
                                    // four listed factors, bit 14 (0x4000) of CalibStatus decides
                                    // between red and green.
                                    this.pluginSettings.CalibLensForeground = Brushes.Black;
                                    this.pluginSettings.CalibLensOpacity = 0.3;
                                }
                                else
                                {
                                    if ((calibStatus.rawValue & 0x4000) != 0)
                                    {
                                        this.pluginSettings.CalibLensForeground = Brushes.Red;
                                        this.pluginSettings.CalibLensOpacity = 1.0;
                                    }
                                    else
                                    {
                                        this.pluginSettings.CalibLensForeground = Brushes.ForestGreen;
                                        this.pluginSettings.CalibLensOpacity = 1.0;
                                    }
                                }

                                //Wiggling
                                if ((imgProcConfig.rawValue & 0x40) == 0x00)
                                {
                                    // Wiggling follows bit 6 (0x40) of ImgProcConfig. Its red
                                    // state comes from bit 0 of CalibStatus2, not CalibStatus.
                                    this.pluginSettings.CalibWigglingForeground = Brushes.Black;
                                    this.pluginSettings.CalibWigglingOpacity = 0.3;
                                }
                                else
                                {
                                    if ((calibStatus2.rawValue & 0x01) != 0)
                                    {
                                        this.pluginSettings.CalibWigglingForeground = Brushes.Red;
                                        this.pluginSettings.CalibWigglingOpacity = 1.0;
                                    }
                                    else
                                    {
                                        this.pluginSettings.CalibWigglingForeground = Brushes.ForestGreen;
                                        this.pluginSettings.CalibWigglingOpacity = 1.0;
                                    }
                                }
                            }
                            else
                            {
                                // ImageDataFormat could not be read, so all three calibration
                                // indicators fall back to dim black.
                                this.pluginSettings.CalibLensForeground = this.pluginSettings.CalibWigglingForeground = this.pluginSettings.CalibFppnForeground = Brushes.Black;
                                this.pluginSettings.CalibLensOpacity = this.pluginSettings.CalibWigglingOpacity = this.pluginSettings.CalibFppnOpacity = 0.3;
                            }
                        }
                        else
                        {
                            // ImgProcConfig could not be read; same fallback.
                            this.pluginSettings.CalibLensForeground = this.pluginSettings.CalibWigglingForeground = this.pluginSettings.CalibFppnForeground = Brushes.Black;
                            this.pluginSettings.CalibLensOpacity = this.pluginSettings.CalibWigglingOpacity = this.pluginSettings.CalibFppnOpacity = 0.3;
                        }
                    }
                    else
                    {
                        // CalibStatus2 could not be read; same fallback.
                        this.pluginSettings.CalibLensForeground = this.pluginSettings.CalibWigglingForeground = this.pluginSettings.CalibFppnForeground = Brushes.Black;
                        this.pluginSettings.CalibLensOpacity = this.pluginSettings.CalibWigglingOpacity = this.pluginSettings.CalibFppnOpacity = 0.3;
                    }
                }
                else
                {
                    // CalibStatus could not be read; same fallback.
                    this.pluginSettings.CalibLensForeground = this.pluginSettings.CalibWigglingForeground = this.pluginSettings.CalibFppnForeground = Brushes.Black;
                    this.pluginSettings.CalibLensOpacity = this.pluginSettings.CalibWigglingOpacity = this.pluginSettings.CalibFppnOpacity = 0.3;
                }

                //Sensor status (switches etc.)
                if (errorStatus == null)
                {
                    // Both status registers must be read before any error indicator is updated; if
                    // either read fails, all five indicators are reset.
                    if (errorStatus2 == null)
                    {
                        // Each set bit turns its indicator red at full opacity, and a clear bit
                        // dims it. Bit 11 of Status drives the illumination indicator.
                        if ((regStatus.rawValue & (1 << 11)) != 0)
                        {
                            this.pluginSettings.ErrorIlluminationForeground = Brushes.Red;
                            this.pluginSettings.ErrorIlluminationOpacity = 1.0;
                        }
                        else
                        {
                            this.pluginSettings.ErrorIlluminationForeground = Brushes.Black;
                            this.pluginSettings.ErrorIlluminationOpacity = 0.3;
                        }

                        // Bit 15 of Status drives the TofCC indicator.
                        if ((regStatus.rawValue & (1 << 15)) != 0)
                        {
                            this.pluginSettings.ErrorTofCcForeground = Brushes.Red;
                            this.pluginSettings.ErrorTofCcOpacity = 1.0;
                        }
                        else
                        {
                            this.pluginSettings.ErrorTofCcForeground = Brushes.Black;
                            this.pluginSettings.ErrorTofCcOpacity = 0.3;
                        }

                        // Bit 0 of Status2 drives ErrorSerdes, and bit 1 drives ErrorCapture
                        // below.
                        if ((regStatus2.rawValue & (1 << 0)) != 0)
                        {
                            this.pluginSettings.ErrorSerdesForeground = Brushes.Red;
                            this.pluginSettings.ErrorSerdesOpacity = 1.0;
                        }
                        else
                        {
                            this.pluginSettings.ErrorSerdesForeground = Brushes.Black;
                            this.pluginSettings.ErrorSerdesOpacity = 0.3;
                        }

                        if ((regStatus2.rawValue & (1 << 1)) != 0)
                        {
                            this.pluginSettings.ErrorCaptureForeground = Brushes.Red;
                            this.pluginSettings.ErrorCaptureOpacity = 1.0;
                        }
                        else
                        {
                            this.pluginSettings.ErrorCaptureForeground = Brushes.Black;
                            this.pluginSettings.ErrorCaptureOpacity = 0.3;
                        }

                        // The temperature error combines Status bits 3, 14 and 4; any one of them
                        // set turns it red. For example, raw 0x4000 sets bit 14 alone, which is
                        // enough.
                        if ((regStatus.rawValue & (1 << 3)) != 0 || (regStatus.rawValue & (1 << 14)) != 0 || (regStatus.rawValue & (1 << 4)) != 0)
                        {
                            this.pluginSettings.ErrorTempForeground = Brushes.Red;
                            this.pluginSettings.ErrorTempOpacity = 1.0;
                        }
                        else
                        {
                            this.pluginSettings.ErrorTempForeground = Brushes.Black;
                            this.pluginSettings.ErrorTempOpacity = 0.3;
                        }
                    }
                    else
                    {
                        // Status2 could not be read, so all five indicators fall back to dim black
                        // even though Status itself was read.
                        this.pluginSettings.ErrorIlluminationForeground = this.pluginSettings.ErrorTofCcForeground = this.pluginSettings.ErrorSerdesForeground = this.pluginSettings.ErrorCaptureForeground = this.pluginSettings.ErrorTempForeground = Brushes.Black;
                        this.pluginSettings.ErrorIlluminationOpacity = this.pluginSettings.ErrorTofCcOpacity = this.pluginSettings.ErrorSerdesOpacity = this.pluginSettings.ErrorCaptureOpacity = this.pluginSettings.ErrorTempOpacity = 0.3;
                    }
                }
                else
                {
                    this.pluginSettings.ErrorIlluminationForeground = this.pluginSettings.ErrorTofCcForeground = this.pluginSettings.ErrorSerdesForeground = this.pluginSettings.ErrorCaptureForeground = this.pluginSettings.ErrorTempForeground = Brushes.Black;
                    this.pluginSettings.ErrorIlluminationOpacity = this.pluginSettings.ErrorTofCcOpacity = this.pluginSettings.ErrorSerdesOpacity = this.pluginSettings.ErrorCaptureOpacity = this.pluginSettings.ErrorTempOpacity = 0.3;
                }
            }
        }

        #endregion

        #region Device settings

        /// <summary>
        /// Reads the integration times through the helper. It shows a single number when all values
        /// agree, otherwise every value separated by spaces. The text box is cleared first, so it
        /// stays empty after any failure.
        /// </summary>
        private void bttnGetIntegrationTime_Click(object sender, RoutedEventArgs e)
        {
            this.tbIntegrationTime.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // If the helper returns an empty array, times[0] below throws and the catch shows
                // the error.
                uint[] times = Evk7512xConfigurationHelper.getIntegrationTimes(this.lorvedorTofApi_);
                bool different = false;
                // Compares neighbours only. {500, 500, 300} differs at the second pair, so the
                // text becomes "500 500 300", while {500, 500} shows "500".
                for (int i = 1; i < times.Length; i++) if (times[i - 1] != times[i]) { different = true; break; }

                if (different)
                    this.tbIntegrationTime.Text = string.Join(" ", times);
                else
                    this.tbIntegrationTime.Text = times[0].ToString();

                this.signal("Integration time read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error reading integration time", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Parses the text box as an unsigned integer and writes it through the helper. Negative or
        /// non-numeric text fails TryParse, and nothing is written.
        /// </summary>
        private void bttnSetIntegrationTime_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                uint integrationTime;
                if (!uint.TryParse(this.tbIntegrationTime.Text, out integrationTime))
                {
                    MessageBox.Show("Please enter a valid integration time", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                int deviceType = this.lorvedorTofApi_.settings.DeviceType;
                // Above 600 the value is refused for both EVK board types. Any other device type
                // gets an information box, and the value is still written.
                if (integrationTime > 600)
                {
                    if (deviceType == (int)CaptureBoardDeviceType.Evk7512x || deviceType == (int)CaptureBoardDeviceType.Evk7502x)
                    {
                        MessageBox.Show("Please enter a valid integration time equal to or below 600µs", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else
                        MessageBox.Show("(Values above 600µs are not accepted without unlocking them first)", "Note", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                Evk7512xConfigurationHelper.setIntegrationTime(this.lorvedorTofApi_, integrationTime);

                this.signal("Integration time written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error in setIntegrationTime", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Reads continuous mode. Index 0 means continuous and index 1 means not, matching the
        /// write in comboContinuousMode_SelectionChanged.
        /// </summary>
        private void bttnGetContinuousMode_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises SelectionChanged, but the write handler returns at
            // once on a null selection, so nothing is written.
            this.comboContinuousMode.SelectedItem = null;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                bool continuosMode = Evk7512xConfigurationHelper.getContinuousMode(this.lorvedorTofApi_);

                // The write handler is detached while the value just read is displayed, so that
                // change is not written straight back to the device; it is attached again right
                // after.
                this.comboContinuousMode.SelectionChanged -= this.comboContinuousMode_SelectionChanged;
                if (continuosMode)
                    this.comboContinuousMode.SelectedIndex = 0;
                else
                    this.comboContinuousMode.SelectedIndex = 1;
                this.comboContinuousMode.SelectionChanged += this.comboContinuousMode_SelectionChanged;

                this.signal("Continuous mode read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error in getContinuousMode", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Writes the selected mode. On any failure the selection is cleared with the handler
        /// detached, so the combo box does not keep showing a value that was not written.
        /// </summary>
        private void comboContinuousMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (this.comboContinuousMode.SelectedItem == null) return;

                // Throwing routes a disconnected state through the same catch, which shows the
                // message and clears the selection.
                if (!this.lorvedorTofApi_.isConnected) throw new InvalidOperationException("Not connected");

                Evk7512xConfigurationHelper.setContinuousMode(this.lorvedorTofApi_, this.comboContinuousMode.SelectedIndex == 0);

                this.signal("Continuous mode written");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error in setContinuousMode", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboContinuousMode.SelectionChanged -= this.comboContinuousMode_SelectionChanged;
                this.comboContinuousMode.SelectedItem = null;
                this.comboContinuousMode.SelectionChanged += this.comboContinuousMode_SelectionChanged;
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Shows the frame rate with four significant digits; for example, 29.97003 shows as 29.97.
        /// </summary>
        private void bttnGetFrameRate_Click(object sender, RoutedEventArgs e)
        {
            this.tbFrameRate.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                float frameRate = Evk7512xConfigurationHelper.getFrameRate(this.lorvedorTofApi_);

                this.tbFrameRate.Text = frameRate.ToString("G4");

                this.signal("Frame rate read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error in getFrameRate", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Parses the text as a float with the current culture and passes it to the helper. No
        /// range check is made in this handler.
        /// </summary>
        private void bttnSetFrameRate_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                float fFrameRate;
                if (!float.TryParse(this.tbFrameRate.Text, out fFrameRate))
                {
                    MessageBox.Show("Please choose a valid frame rate", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Evk7512xConfigurationHelper.setFrameRate(this.lorvedorTofApi_, fFrameRate);

                this.signal("Frame rate written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error in setFrameRate", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Read-modify-write of Mode0: only the SoftwareTrigger field is set to 1, and the other
        /// fields keep the values just read.
        /// </summary>
        private void bttnTrigger_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The nameof expression gives "Mode0", the same register bttnErrorsClear_Click
                // writes.
                Register r = this.lorvedorTofApi_.readRegister(nameof(Reg.Mode0));
                r["SoftwareTrigger"] = 1.0;
                r.write();

                this.signal("Trigger written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Rebuilds the list of selectable frequencies from the device each time the drop-down
        /// opens. Values are shown in MHz with one decimal: 80000000 Hz shows as "80.0". A null
        /// list leaves the current items unchanged.
        /// </summary>
        private void comboModulationFrequency_DropDownOpened(object sender, EventArgs e)
        {
            if (!this.lorvedorTofApi_.isConnected)
            {
                MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboModulationFrequency.IsDropDownOpen = false;
                return;
            }

            List<Evk7512xConfigurationHelper.ModFreq> mfc = Evk7512xConfigurationHelper.getAllPossibleModulationFrequencies(this.lorvedorTofApi_);
            if (mfc == null) return;

            // The write handler is detached while the items are cleared and refilled, so neither
            // the clear nor the restored selection writes a frequency.
            this.comboModulationFrequency.SelectionChanged -= this.comboModulationFrequency_SelectionChanged;
            object item = this.comboModulationFrequency.SelectedItem;
            this.comboModulationFrequency.Items.Clear();
            this.comboModulationFrequency.SelectedItem = item;
            foreach (Evk7512xConfigurationHelper.ModFreq mf in mfc)
                this.comboModulationFrequency.Items.Add((mf.modulationFrequency / 1e6).ToString("F1"));
            this.comboModulationFrequency.SelectionChanged += this.comboModulationFrequency_SelectionChanged;
        }

        /// <summary>
        /// Shows the current frequency as the only item and selects it. The divider values returned
        /// by the helper go into the tooltip.
        /// </summary>
        private void bttnGetModulationFrequency_Click(object sender, RoutedEventArgs e)
        {
            this.comboModulationFrequency.SelectedItem = null;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                int rDiv, nDiv;
                uint modFreq = Evk7512xConfigurationHelper.getModulationFrequency(this.lorvedorTofApi_, out rDiv, out nDiv);

                this.comboModulationFrequency.SelectionChanged -= this.comboModulationFrequency_SelectionChanged;
                this.comboModulationFrequency.Items.Clear();
                // Uses the same MHz, one-decimal format as the drop-down list, so
                // comboModulationFrequency_SelectionChanged can parse it back.
                this.comboModulationFrequency.Items.Add((modFreq / 1e6).ToString("F1"));
                this.comboModulationFrequency.SelectedIndex = 0;
                this.comboModulationFrequency.SelectionChanged += this.comboModulationFrequency_SelectionChanged;

                this.comboModulationFrequency.ToolTip = "rDiv=" + rDiv.ToString() + ", nDiv=" + nDiv.ToString();
                this.signal("Modulation frequency read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error in getModulationFrequency", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Converts the selected MHz text back to Hz before writing: "80.0" becomes 80000000. Each
        /// failure path clears the selection with the handler detached.
        /// </summary>
        private void comboModulationFrequency_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (this.comboModulationFrequency.SelectedItem == null) return;

                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.comboModulationFrequency.SelectionChanged -= this.comboModulationFrequency_SelectionChanged;
                    this.comboModulationFrequency.SelectedItem = null;
                    this.comboModulationFrequency.SelectionChanged += this.comboModulationFrequency_SelectionChanged;
                    return;
                }

                double freq;
                if (!double.TryParse((string)this.comboModulationFrequency.SelectedItem, out freq))
                {
                    MessageBox.Show("Please choose a valid modulation frequency", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.comboModulationFrequency.SelectionChanged -= this.comboModulationFrequency_SelectionChanged;
                    this.comboModulationFrequency.SelectedItem = null;
                    this.comboModulationFrequency.SelectionChanged += this.comboModulationFrequency_SelectionChanged;
                    return;
                }

                int rDiv, nDiv;
                // The helper returns the divider values it used, and these replace the tooltip
                // text shown after a read.
                Evk7512xConfigurationHelper.setModulationFrequency(this.lorvedorTofApi_, (uint)(freq * 1e6), out rDiv, out nDiv);
                this.comboModulationFrequency.ToolTip = "rDiv=" + rDiv.ToString() + ", nDiv=" + nDiv.ToString();

                this.signal("Modulation frequency written");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error in setModulationFrequency", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboModulationFrequency.SelectionChanged -= this.comboModulationFrequency_SelectionChanged;
                this.comboModulationFrequency.SelectedItem = null;
                this.comboModulationFrequency.SelectionChanged += this.comboModulationFrequency_SelectionChanged;
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Reads the single field of IllPower into the text box; the box is cleared first so a
        /// failed read leaves it empty.
        /// </summary>
        private void bttnGetIlluminationPower_Click(object sender, RoutedEventArgs e)
        {
            this.tbIlluminationPower.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                this.tbIlluminationPower.InvalidateVisual(); //HACK: For some reason this needs to be called, otherwise the data binding kills the combobox selection color

                Register illPower = this.lorvedorTofApi_.readRegister(nameof(Reg.IllPower));
                // The field value is shown with default number formatting, which double.TryParse
                // in the write handler accepts.
                this.tbIlluminationPower.Text = illPower.firstAndOnlyField.ToString();

                this.signal("Illumination power read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error reading IllPower", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Accepts any number from 0 to 100 inclusive, decimals included, and writes it to
        /// IllPower. Values outside that range, or text that does not parse, show an error and
        /// write nothing.
        /// </summary>
        private void bttnSetIlluminationPower_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                double power;
                if (!double.TryParse(this.tbIlluminationPower.Text, out power))
                {
                    MessageBox.Show("Please choose a valid illumination power", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (power > 100 || power < 0)
                {
                    MessageBox.Show("Value not within 0 and 100!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                this.lorvedorTofApi_.writeRegister(nameof(Reg.IllPower), power);

                this.signal("Illumination power written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error writing IllPower", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Shows the current TimClockCurrent value as the only item, with the write handler
        /// detached so the selection is not written back.
        /// </summary>
        private void bttnGetTimClock_Click(object sender, RoutedEventArgs e)
        {
            this.comboTimClock.SelectedItem = null;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Register timClockCurrent = this.lorvedorTofApi_.readRegister("TimClockCurrent");

                this.comboTimClock.SelectionChanged -= this.comboTimClock_SelectionChanged;
                this.comboTimClock.Items.Clear();
                // The read value becomes the only item; it is replaced by the fixed list the next
                // time the drop-down opens.
                this.comboTimClock.Items.Add(timClockCurrent.firstAndOnlyField.ToString());
                this.comboTimClock.SelectedIndex = 0;
                this.comboTimClock.SelectionChanged += this.comboTimClock_SelectionChanged;

                this.signal("Input frequency read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error reading TimClockCurrent", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Replaces the items with six fixed frequencies, 40 to 80 in steps of 8. These are the
        /// values the mode-bit formula in comboTimClock_SelectionChanged maps to codes 2 to 7.
        /// </summary>
        private void comboTimClock_DropDownOpened(object sender, EventArgs e)
        {
            if (!this.lorvedorTofApi_.isConnected)
            {
                MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboTimClock.IsDropDownOpen = false;
                return;
            }

            this.comboTimClock.SelectionChanged -= this.comboTimClock_SelectionChanged;
            object item = this.comboTimClock.SelectedItem;
            this.comboTimClock.Items.Clear();
            this.comboTimClock.SelectedItem = item;
            this.comboTimClock.Items.Add("40");
            this.comboTimClock.Items.Add("48");
            this.comboTimClock.Items.Add("56");
            this.comboTimClock.Items.Add("64");
            this.comboTimClock.Items.Add("72");
            this.comboTimClock.Items.Add("80");
            this.comboTimClock.SelectionChanged += this.comboTimClock_SelectionChanged;
        }

        /// <summary>
        /// Writes the chosen frequency twice: first as a 3-bit code in the edited frame table's
        /// mode register, then as the TimClock register after the table switch.
        /// </summary>
        private void comboTimClock_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (this.comboTimClock.SelectedItem == null) return;

                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.comboTimClock.SelectionChanged -= this.comboTimClock_SelectionChanged;
                    this.comboTimClock.SelectedItem = null;
                    this.comboTimClock.SelectionChanged += this.comboTimClock_SelectionChanged;
                    return;
                }

                double freq;
                if (!double.TryParse((string)this.comboTimClock.SelectedItem, out freq))
                {
                    MessageBox.Show("Please input a valid frequency", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.comboTimClock.SelectionChanged -= this.comboTimClock_SelectionChanged;
                    this.comboTimClock.SelectedItem = null;
                    this.comboTimClock.SelectionChanged += this.comboTimClock_SelectionChanged;
                    return;
                }

                // A null table name stops the write silently, without an error box.
                string activeFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                if (activeFrameTable == null) return;

                Register tLtNMode = this.lorvedorTofApi_.readRegister("t" + activeFrameTable + "_mode");
                // Clears bits 9 to 11 (0xE00) of the mode register and keeps every other bit.
                tLtNMode.rawValue = tLtNMode.rawValue & 0xFFFFFFFFFFFFF1FF;
                // The code is freq / 8 - 3, shifted into bits 9 to 11: 40 gives 2 (0x400), 64
                // gives 5 (0xA00) and 80 gives 7 (0xE00). Only the six listed frequencies give
                // codes that fit within the three bits.
                tLtNMode.rawValue = tLtNMode.rawValue | (uint)(((int)(freq / 8 - 3)) << 9);
                tLtNMode.write();

                try
                {
                    // The table switch comes before the TimClock write. If either throws, the
                    // selection is cleared and the exception is rethrown to the outer catch, which
                    // shows the error box.
                    Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);
                    this.lorvedorTofApi_.writeRegister("TimClock", freq);
                }
                catch
                {
                    this.comboTimClock.SelectionChanged -= this.comboTimClock_SelectionChanged;
                    this.comboTimClock.SelectedItem = null;
                    this.comboTimClock.SelectionChanged += this.comboTimClock_SelectionChanged;
                    throw;
                }

                this.signal("Input frequency written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error setting TIM clock", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Reads MixhVoltage and formats it with the current culture, the same culture
        /// double.TryParse uses when the value is written back.
        /// </summary>
        private void bttnGetMixhVoltage_Click(object sender, RoutedEventArgs e)
        {
            this.comboMixhVoltage.SelectedItem = null;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Register mixhVoltage = this.lorvedorTofApi_.readRegister("MixhVoltage");

                this.comboMixhVoltage.SelectionChanged -= this.comboMixhVoltage_SelectionChanged;
                this.comboMixhVoltage.Items.Clear();
                // The read value becomes the only item until the drop-down is opened and rebuilds
                // the list.
                this.comboMixhVoltage.Items.Add(mixhVoltage.firstAndOnlyField.ToString(CultureInfo.CurrentCulture));
                this.comboMixhVoltage.SelectedIndex = 0;
                this.comboMixhVoltage.SelectionChanged += this.comboMixhVoltage_SelectionChanged;

                this.signal("MIXH voltage read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error reading MIXH voltage", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Offers voltages from 1.0 upward: two loops stepping by 0.2, with 1.5 added between them.
        /// All items use the current culture, so a comma decimal separator still parses in the
        /// write handler.
        /// </summary>
        private void comboMixhVoltage_DropDownOpened(object sender, EventArgs e)
        {
            if (!this.lorvedorTofApi_.isConnected)
            {
                MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboMixhVoltage.IsDropDownOpen = false;
                return;
            }

            this.comboMixhVoltage.SelectionChanged -= this.comboMixhVoltage_SelectionChanged;
            object item = this.comboMixhVoltage.SelectedItem;
            this.comboMixhVoltage.Items.Clear();
            this.comboMixhVoltage.SelectedItem = item;
            for (double d = 1.0; d <= 1.4; d += 0.2) this.comboMixhVoltage.Items.Add(d.ToString(CultureInfo.CurrentCulture));
            this.comboMixhVoltage.Items.Add((1.5).ToString(CultureInfo.CurrentCulture));
            for (double d = 1.6; d <= 2.2; d += 0.2) this.comboMixhVoltage.Items.Add(d.ToString(CultureInfo.CurrentCulture));
            this.comboMixhVoltage.SelectionChanged += this.comboMixhVoltage_SelectionChanged;
        }

        /// <summary>
        /// Writes the chosen voltage. A failure of either register write clears the selection and
        /// rethrows to the outer catch.
        /// </summary>
        private void comboMixhVoltage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (this.comboMixhVoltage.SelectedItem == null) return;

                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.comboMixhVoltage.SelectionChanged -= this.comboMixhVoltage_SelectionChanged;
                    this.comboMixhVoltage.SelectedItem = null;
                    this.comboMixhVoltage.SelectionChanged += this.comboMixhVoltage_SelectionChanged;
                    return;
                }

                double voltage;
                if (!double.TryParse((string)this.comboMixhVoltage.SelectedItem, out voltage))
                {
                    MessageBox.Show("Please input a valid voltage", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.comboMixhVoltage.SelectionChanged -= this.comboMixhVoltage_SelectionChanged;
                    this.comboMixhVoltage.SelectedItem = null;
                    this.comboMixhVoltage.SelectionChanged += this.comboMixhVoltage_SelectionChanged;
                    return;
                }

                try
                {
                    // CmdEnablePassword is written immediately before MixhVoltage; if this write
                    // throws, the MixhVoltage write is not attempted.
                    this.lorvedorTofApi_.writeRegister(nameof(Reg.CmdEnablePassword), 60231UL);
                    this.lorvedorTofApi_.writeRegister(nameof(Reg.MixhVoltage), voltage);
                    this.signal("MIXH voltage written");
                }
                catch
                {
                    this.comboMixhVoltage.SelectionChanged -= this.comboMixhVoltage_SelectionChanged;
                    this.comboMixhVoltage.SelectedItem = null;
                    this.comboMixhVoltage.SelectionChanged += this.comboMixhVoltage_SelectionChanged;
                    throw;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error setting MIXH voltage", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Uses bits 6 and 7 of the settings register of the table named by getFrameTableInd as the
        /// combo index: raw 0x80 gives (0x80 &gt;&gt; 6) &amp; 3 = 2.
        /// </summary>
        private void bttnGetFlipMirror_Click(object sender, RoutedEventArgs e)
        {
            this.comboFlipMirror.SelectedItem = null;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNSettings = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_settings");

                this.comboFlipMirror.SelectionChanged -= this.comboFlipMirror_SelectionChanged;
                this.comboFlipMirror.SelectedIndex = (int)(tLtNSettings.rawValue >> 6) & 3;
                this.comboFlipMirror.SelectionChanged += this.comboFlipMirror_SelectionChanged;

                this.signal("Flip/mirror read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error reading flip/mirror", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Writes the selected flip/mirror index into bits 6 and 7 of the edited table's settings
        /// register.
        /// </summary>
        private void comboFlipMirror_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (this.comboFlipMirror.SelectedItem == null) return;

                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.comboFlipMirror.SelectionChanged -= this.comboFlipMirror_SelectionChanged;
                    this.comboFlipMirror.SelectedItem = null;
                    this.comboFlipMirror.SelectionChanged += this.comboFlipMirror_SelectionChanged;
                    return;
                }

                // A null table name clears the selection and stops without an error box.
                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                if (copyFrameTable == null)
                {
                    this.comboFlipMirror.SelectionChanged -= this.comboFlipMirror_SelectionChanged;
                    this.comboFlipMirror.SelectedItem = null;
                    this.comboFlipMirror.SelectionChanged += this.comboFlipMirror_SelectionChanged;
                    return;
                }
                // Swaps table numbers 1 and 2: "1" gives 1 - 0 + 1 = 2, and "2" gives 1 - 1 + 1 =
                // 1. The other table supplies the base value that the edit keeps.
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                try
                {
                    Register otherTLtNSettings = this.lorvedorTofApi_.readRegister("t" + otherFrameTable + "_settings");
                    // The edited table's register is built with newRegister. Its whole raw value
                    // is then taken from the other table's settings, so its own earlier bits are
                    // not kept.
                    Register tLtNSettings = this.lorvedorTofApi_.newRegister("t" + copyFrameTable + "_settings");
                    // Clears bits 6 and 7 before the new index is merged in.
                    tLtNSettings.rawValue = otherTLtNSettings.rawValue & 0xFFFFFFFFFFFFFF3F;
                    // 0xC0 keeps the two flip/mirror bits. Index 3 gives 3 << 6 = 0xC0.
                    tLtNSettings.rawValue = tLtNSettings.rawValue | (uint)((this.comboFlipMirror.SelectedIndex << 6) & 0xC0);
                    tLtNSettings.write();
                    // switchTable is called only after the write returns without throwing.
                    Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);
                }
                catch
                {
                    this.comboFlipMirror.SelectionChanged -= this.comboFlipMirror_SelectionChanged;
                    this.comboFlipMirror.SelectedItem = null;
                    this.comboFlipMirror.SelectionChanged += this.comboFlipMirror_SelectionChanged;
                    throw;
                }

                this.signal("Flip/mirror written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error setting flip/mirror", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// The X start is stored in units of 16 pixels in bits 0 to 7; a stored 6 shows as 96.
        /// </summary>
        private void bttnGetRoiStartX_Click(object sender, RoutedEventArgs e)
        {
            this.tbRoiStartX.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNRoiStart = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_roi_start");

                this.tbRoiStartX.Text = ((tLtNRoiStart.rawValue & 0xFF) * 16).ToString();

                this.signal("ROI X start read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Writes the X start. Values from 0 to 320 are accepted and then divided by 16 with
        /// truncation, so 100 becomes 6 and reads back as 96.
        /// </summary>
        private void bttnSetRoiStartX_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ushort inputValue;
                if (!ushort.TryParse(this.tbRoiStartX.Text, out inputValue))
                {
                    MessageBox.Show("Value not parsable!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (inputValue > 320)
                {
                    MessageBox.Show("Value not within 0 and 320!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                inputValue = (ushort)(inputValue / 16);

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                // Same 1-to-2 swap as in comboFlipMirror_SelectionChanged.
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                Register otherTLtNRoiStart = this.lorvedorTofApi_.readRegister("t" + otherFrameTable + "_roi_start");
                Register tLtNRoiStart = this.lorvedorTofApi_.newRegister("t" + copyFrameTable + "_roi_start");
                // Bits 0 to 7 come from the input; bits 8 and up keep the other table's value,
                // which includes the Y start.
                tLtNRoiStart.rawValue = otherTLtNRoiStart.rawValue & 0xFFFFFFFFFFFFFF00;
                tLtNRoiStart.rawValue = tLtNRoiStart.rawValue | inputValue;
                tLtNRoiStart.write();

                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);

                this.signal("ROI X start written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// The Y start sits in bits 8 to 15 without scaling: raw 0x6414 shows as 100.
        /// </summary>
        private void bttnGetRoiStartY_Click(object sender, RoutedEventArgs e)
        {
            this.tbRoiStartY.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNRoiStart = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_roi_start");

                this.tbRoiStartY.Text = ((tLtNRoiStart.rawValue >> 8) & 255).ToString();

                this.signal("ROI Y start read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Accepts 0 to 240 and stores the value unscaled in bits 8 to 15. The X start is kept from
        /// the other table's register.
        /// </summary>
        private void bttnSetRoiStartY_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ushort inputValue;
                if (!ushort.TryParse(this.tbRoiStartY.Text, out inputValue))
                {
                    MessageBox.Show("Value not parsable!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (inputValue > 240)
                {
                    MessageBox.Show("Value not within 0 and 240!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                Register otherTLtNRoiStart = this.lorvedorTofApi_.readRegister("t" + otherFrameTable + "_roi_start");
                Register tLtNRoiStart = this.lorvedorTofApi_.newRegister("t" + copyFrameTable + "_roi_start");
                tLtNRoiStart.rawValue = otherTLtNRoiStart.rawValue & 0xFFFFFFFFFFFF00FF;
                // 100 becomes 0x6400. The result fits a ushort, since 240 << 8 = 61440.
                tLtNRoiStart.rawValue = tLtNRoiStart.rawValue | (ushort)(inputValue << 8);
                tLtNRoiStart.write();

                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);

                this.signal("ROI Y start written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// The X size uses the same 16-pixel units as the X start, in bits 0 to 7 of the roi_size
        /// register.
        /// </summary>
        private void bttnGetRoiSizeX_Click(object sender, RoutedEventArgs e)
        {
            this.tbRoiSizeX.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNRoiSize = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_roi_size");

                this.tbRoiSizeX.Text = ((tLtNRoiSize.rawValue & 0xFF) * 16).ToString();

                this.signal("ROI X size read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Accepts 48 to 320 and stores the size divided by 16: 48 becomes 3, 320 becomes 20, and
        /// 100 truncates to 6.
        /// </summary>
        private void bttnSetRoiSizeX_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ushort inputValue;
                if (!ushort.TryParse(this.tbRoiSizeX.Text, out inputValue))
                {
                    MessageBox.Show("Value not parsable!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (inputValue < 48 || inputValue > 320)
                {
                    MessageBox.Show("Value not within 48 and 320!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                inputValue = (ushort)(inputValue / 16);

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                // A null table name stops the write silently.
                if (copyFrameTable == null) return;
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                Register otherTLtNRoiSize = this.lorvedorTofApi_.readRegister("t" + otherFrameTable + "_roi_size");
                Register tLtNRoiSize = this.lorvedorTofApi_.newRegister("t" + copyFrameTable + "_roi_size");
                tLtNRoiSize.rawValue = otherTLtNRoiSize.rawValue & 0xFFFFFFFFFFFFFF00;
                tLtNRoiSize.rawValue = tLtNRoiSize.rawValue | inputValue;
                tLtNRoiSize.write();

                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);

                this.signal("ROI X size written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// The Y size is read from bits 8 to 15 without scaling.
        /// </summary>
        private void bttnGetRoiSizeY_Click(object sender, RoutedEventArgs e)
        {
            this.tbRoiSizeY.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNRoiSize = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_roi_size");

                this.tbRoiSizeY.Text = ((tLtNRoiSize.rawValue >> 8) & 255).ToString();

                this.signal("ROI Y size read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Accepts 2 to 240, stored unscaled in bits 8 to 15; bits 0 to 7 keep the other table's X
        /// size.
        /// </summary>
        private void bttnSetRoiSizeY_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ushort inputValue;
                if (!ushort.TryParse(this.tbRoiSizeY.Text, out inputValue))
                {
                    MessageBox.Show("Value not parsable!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (inputValue < 2 || inputValue > 240)
                {
                    MessageBox.Show("Value not within 2 and 240!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                if (copyFrameTable == null) return;
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                Register otherTLtNRoiSize = this.lorvedorTofApi_.readRegister("t" + otherFrameTable + "_roi_size");
                Register tLtNRoiSize = this.lorvedorTofApi_.newRegister("t" + copyFrameTable + "_roi_size");
                tLtNRoiSize.rawValue = otherTLtNRoiSize.rawValue & 0xFFFFFFFFFFFF00FF;
                tLtNRoiSize.rawValue = tLtNRoiSize.rawValue | (ushort)(inputValue << 8);
                tLtNRoiSize.write();

                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);

                this.signal("ROI Y size written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// The raw value of the upper limit register is shown unchanged.
        /// </summary>
        private void bttnGetRoiStatisticsLimitUpper_Click(object sender, RoutedEventArgs e)
        {
            this.tbStatisticsLimitUpper.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNUpperLimit = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_upper_limit");

                this.tbStatisticsLimitUpper.Text = tLtNUpperLimit.rawValue.ToString();

                this.signal("Statistics upper limit read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Accepts 0 to 4095, any 12-bit value, and writes it whole to the edited table's
        /// upper_limit register. Unlike the ROI writes, nothing is merged from the other table.
        /// </summary>
        private void bttnSetRoiStatisticsLimitUpper_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ushort inputValue;
                if (!ushort.TryParse(this.tbStatisticsLimitUpper.Text, out inputValue))
                {
                    MessageBox.Show("Value not parsable!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (inputValue > 4095)
                {
                    MessageBox.Show("Value not within 0 and 4095!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                if (copyFrameTable == null) return;
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                this.lorvedorTofApi_.writeRegister("t" + copyFrameTable + "_upper_limit", (ulong)inputValue);

                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);

                this.signal("Statistics upper limit written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Reads the lower limit the same way the upper limit is read.
        /// </summary>
        private void bttnGetRoiStatisticsLimitLower_Click(object sender, RoutedEventArgs e)
        {
            this.tbStatisticsLimitLower.Text = "";
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNLowerLimit = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_lower_limit");

                this.tbStatisticsLimitLower.Text = tLtNLowerLimit.rawValue.ToString();

                this.signal("Statistics lower limit read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Same rules as the upper limit: 0 to 4095, written whole, then switchTable.
        /// </summary>
        private void bttnSetRoiStatisticsLimitLower_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ushort inputValue;
                if (!ushort.TryParse(this.tbStatisticsLimitLower.Text, out inputValue))
                {
                    MessageBox.Show("Value not parsable!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (inputValue > 4095)
                {
                    MessageBox.Show("Value not within 0 and 4095!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                if (copyFrameTable == null) return;
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                this.lorvedorTofApi_.writeRegister("t" + copyFrameTable + "_lower_limit", (ulong)inputValue);

                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);

                this.signal("Statistics lower limit written");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Pressing Return in the text box runs the same code as the Set button; that code does not
        /// use the null sender and arguments.
        /// </summary>
        private void tbIntegrationTime_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetIntegrationTime_Click(null, null);
        }

        /// <summary>
        /// Return writes the frame rate, the same as the Set button.
        /// </summary>
        private void tbFrameRate_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetFrameRate_Click(null, null);
        }

        /// <summary>
        /// Return writes the illumination power, including its 0 to 100 check.
        /// </summary>
        private void tbIlluminationPower_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetIlluminationPower_Click(null, null);
        }

        /// <summary>
        /// Return writes the X start, including its 0 to 320 check and division by 16.
        /// </summary>
        private void tbRoiStartX_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetRoiStartX_Click(null, null);
        }

        /// <summary>
        /// Return writes the Y start, including its 0 to 240 check.
        /// </summary>
        private void tbRoiStartY_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetRoiStartY_Click(null, null);
        }

        /// <summary>
        /// Return writes the X size, including its 48 to 320 check.
        /// </summary>
        private void tbRoiSizeX_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetRoiSizeX_Click(null, null);
        }

        /// <summary>
        /// Return writes the Y size, including its 2 to 240 check.
        /// </summary>
        private void tbRoiSizeY_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetRoiSizeY_Click(null, null);
        }

        /// <summary>
        /// Return writes the statistics upper limit.
        /// </summary>
        private void tbStatisticsLimitUpper_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetRoiStatisticsLimitUpper_Click(null, null);
        }

        /// <summary>
        /// Return writes the statistics lower limit.
        /// </summary>
        private void tbStatisticsLimitLower_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.bttnSetRoiStatisticsLimitLower_Click(null, null);
        }

        /// <summary>
        /// Bit 11 of the settings register gives the combo index: 0 when the bit is clear, 1 when
        /// it is set.
        /// </summary>
        private void bttnGetMetadata2_Click(object sender, RoutedEventArgs e)
        {
            this.comboMetadata2.SelectedItem = null;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                {
                    MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNSettings = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_settings");

                this.comboMetadata2.SelectionChanged -= this.comboMetadata2_SelectionChanged;
                this.comboMetadata2.SelectedIndex = (int)(tLtNSettings.rawValue >> 11) & 1;
                this.comboMetadata2.SelectionChanged += this.comboMetadata2_SelectionChanged;

                this.signal("MetaData2 read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Writes the selected index into bit 11 of the edited table's settings, starting from the
        /// other table's value.
        /// </summary>
        private void comboMetadata2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (this.comboMetadata2.SelectedItem == null) return;

                if (!this.lorvedorTofApi_.isConnected) throw new InvalidOperationException("Not connected");

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();
                Register otherTLtNSettings = this.lorvedorTofApi_.readRegister("t" + otherFrameTable + "_settings");

                Register tLtNSettings = this.lorvedorTofApi_.newRegister("t" + copyFrameTable + "_settings");
                tLtNSettings.rawValue = otherTLtNSettings.rawValue & 0xFFFFFFFFFFFFF7FF;
                // 0x800 is 1 << 11, so only bit 11 can be set.
                tLtNSettings.rawValue = tLtNSettings.rawValue | (uint)((this.comboMetadata2.SelectedIndex << 11) & 0x800);
                tLtNSettings.write();

                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);

                this.signal("MetaData2 written");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboMetadata2.SelectionChanged -= this.comboMetadata2_SelectionChanged;
                this.comboMetadata2.SelectedItem = null;
                this.comboMetadata2.SelectionChanged += this.comboMetadata2_SelectionChanged;
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Acts only for an Evk7512x in the same serial range that makes the old gain row visible.
        /// For any other device the click does nothing, not even clearing the combo box.
        /// </summary>
        private void bttnGetGainModeOld_Click(object sender, RoutedEventArgs e)
        {
            if (this.lorvedorTofApi_.settings.DeviceType == (int)CaptureBoardDeviceType.Evk7512x && this.lorvedorTofApi_.settings.SequentialNr > 30000 && this.lorvedorTofApi_.settings.SequentialNr < 59999)
            {
                this.comboGainModeOld.SelectedItem = null;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                try
                {
                    if (!this.lorvedorTofApi_.isConnected)
                    {
                        MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    Register bxLatch = this.lorvedorTofApi_.readRegister("BX_LATCH");

                    this.comboGainModeOld.SelectionChanged -= this.comboGainModeOld_SelectionChanged;
                    // Bits 2 and 3 of BX_LATCH form the index: raw 0x8 gives (0x8 & 0xC) >> 2 = 2.
                    this.comboGainModeOld.SelectedIndex = (int)(bxLatch.rawValue & 0xC) >> 2;
                    this.comboGainModeOld.SelectionChanged += this.comboGainModeOld_SelectionChanged;

                    this.signal("Gain mode read");
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
                finally { Mouse.OverrideCursor = null; }
            }
        }

        /// <summary>
        /// After a Yes answer, writes the index into bits 2 and 3 of bx_latch and resets the TofCC.
        /// Answering No throws, so the catch shows "User aborted" and clears the selection.
        /// </summary>
        private void comboGainModeOld_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (this.comboGainModeOld.SelectedItem == null) return;

                if (!this.lorvedorTofApi_.isConnected) throw new InvalidOperationException("Not connected");

                if (MessageBox.Show("Changing the gain mode stores the current TofCC configuration into NV-memory. Continue?", "Information", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    throw new Exception("User aborted");

                Register bxLatch = this.lorvedorTofApi_.readRegister("bx_latch");
                // Clears bits 2 and 3 (0xC) before the index is shifted in; index 3 gives 0xC.
                bxLatch.rawValue = bxLatch.rawValue & 0xFFFFFFFFFFFFFFF3;
                bxLatch.rawValue = bxLatch.rawValue | ((ulong)this.comboGainModeOld.SelectedIndex << 2);
                bxLatch.write();
                Evk7512xConfigurationHelper.resetTofCc(this.lorvedorTofApi_);

                this.signal("Gain mode written");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboGainModeOld.SelectionChanged -= this.comboGainModeOld_SelectionChanged;
                this.comboGainModeOld.SelectedItem = null;
                this.comboGainModeOld.SelectionChanged += this.comboGainModeOld_SelectionChanged;
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Acts only on Evk7502x, and reads bits 2 and 3 of the per-table bx_latch register.
        /// </summary>
        private void bttnGetGainMode_Click(object sender, RoutedEventArgs e)
        {
            if (this.lorvedorTofApi_.settings.DeviceType == (int)CaptureBoardDeviceType.Evk7502x)
            {
                this.comboGainMode.SelectedItem = null;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                try
                {
                    if (!this.lorvedorTofApi_.isConnected)
                        throw new InvalidOperationException("Not connected");

                    string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                    Register tLtNBxLatch = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_bx_latch");

                    this.comboGainMode.SelectionChanged -= this.comboGainMode_SelectionChanged;
                    this.comboGainMode.SelectedIndex = (int)(tLtNBxLatch.rawValue & 0xC) >> 2;
                    this.comboGainMode.SelectionChanged += this.comboGainMode_SelectionChanged;

                    this.signal("Gain mode read");
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
                finally { Mouse.OverrideCursor = null; }
            }
        }

        /// <summary>
        /// Per-table gain write: the edited table's own bx_latch is read and changed, then the
        /// table is switched and the TofCC reset, in that order.
        /// </summary>
        private void comboGainMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (this.comboGainMode.SelectedItem == null) return;

                if (!this.lorvedorTofApi_.isConnected)
                    throw new InvalidOperationException("Not connected");

                if (MessageBox.Show("Changing the gain mode stores the current TofCC configuration into NV-memory. Continue?", "Information", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    throw new Exception("User aborted");

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                Register tLtNBxLatch = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_bx_latch");
                tLtNBxLatch.rawValue = tLtNBxLatch.rawValue & 0xFFFFFFFFFFFFFFF3;
                tLtNBxLatch.rawValue = tLtNBxLatch.rawValue | ((ulong)this.comboGainMode.SelectedIndex << 2);
                tLtNBxLatch.write();
                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);
                Evk7512xConfigurationHelper.resetTofCc(this.lorvedorTofApi_);

                this.signal("Gain mode written");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboGainMode.SelectionChanged -= this.comboGainMode_SelectionChanged;
                this.comboGainMode.SelectedItem = null;
                this.comboGainMode.SelectionChanged += this.comboGainMode_SelectionChanged;
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Uses the named binning field of the settings register instead of bit masks. The field
        /// name comes from t1_settings but is used for either table.
        /// </summary>
        private void bttnGetBinning_Click(object sender, RoutedEventArgs e)
        {
            this.comboBinning.SelectedItem = null;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                    throw new InvalidOperationException("Not connected");

                string copyFrameTable = Evk7512xConfigurationHelper.getFrameTableInd(this.lorvedorTofApi_, true);
                Register tLtNSettings = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_settings");

                this.comboBinning.SelectionChanged -= this.comboBinning_SelectionChanged;
                // The field value becomes the combo index directly, so the item order has to
                // follow the field's values.
                this.comboBinning.SelectedIndex = (int)tLtNSettings[nameof(Reg.t1_settings.binning)];
                this.comboBinning.SelectionChanged += this.comboBinning_SelectionChanged;

                this.signal("Binning read");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Changes only the binning field of the edited table's own settings, then switches tables.
        /// </summary>
        private void comboBinning_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (this.comboBinning.SelectedItem == null) return;

                if (!this.lorvedorTofApi_.isConnected)
                    throw new InvalidOperationException("Not connected");

                string copyFrameTable = Evk7512xConfigurationHelper.copyActiveFrameTable(this.lorvedorTofApi_);
                string otherFrameTable = (1 - (int.Parse(copyFrameTable) - 1) + 1).ToString();

                Register tLtNSettings = this.lorvedorTofApi_.readRegister("t" + copyFrameTable + "_settings");
                tLtNSettings[nameof(Reg.t1_settings.binning)] = this.comboBinning.SelectedIndex;
                tLtNSettings.write();
                Evk7512xConfigurationHelper.switchTable(this.lorvedorTofApi_);

                this.signal("Binning written");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.comboBinning.SelectionChanged -= this.comboBinning_SelectionChanged;
                this.comboBinning.SelectedItem = null;
                this.comboBinning.SelectionChanged += this.comboBinning_SelectionChanged;
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Sets bit 6 (value 64) of Mode0 and writes it back with the other bits as read.
        /// </summary>
        private void bttnErrorsClear_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                    throw new InvalidOperationException("Not connected");

                Register mode0 = this.lorvedorTofApi_.readRegister("Mode0");
                mode0.rawValue |= 1 << 6;
                mode0.write();

                this.signal("Errors cleared");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Checked means paused, and the timer is disposed. Unchecking creates a new timer whose
        /// first tick comes after 2000 ms.
        /// </summary>
        private void bttnPausePeriodicRead_Click(object sender, RoutedEventArgs e)
        {
            if (this.bttnPausePeriodicread.IsChecked.Value)
                this.logTimer_.Dispose();
            else
                this.logTimer_ = new Timer(tick, null, 2000, 2000);
        }

        /// <summary>
        /// Asks for confirmation first because the reset stores the configuration. Answering No
        /// throws into the catch, which shows "User aborted".
        /// </summary>
        private void bttnResetTofcc_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (!this.lorvedorTofApi_.isConnected)
                    throw new InvalidOperationException("Not connected");

                if (MessageBox.Show("Resetting stores the current TofCC configuration into NV-memory. Continue?", "Information", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    throw new Exception("User aborted");

                Evk7512xConfigurationHelper.resetTofCc(this.lorvedorTofApi_);

                this.signal("TofCC resetted");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Shows a status text that fades from black to white over 15 seconds. Each call creates a
        /// new brush because the animation needs an unfrozen brush, and a new animation restarts
        /// the fade for every message.
        /// </summary>
        private void signal(string text)
        {
            this.popupSuccessText.Content = text;
            ColorAnimation animation = new ColorAnimation(Colors.Black, Colors.White, new Duration(TimeSpan.FromSeconds(15.0)));
            this.popupSuccessText.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            this.popupSuccessText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }

        /// <summary>
        /// Shared drop-down guard: when disconnected it shows an error and closes the drop-down if
        /// the sender is a ComboBox.
        /// </summary>
        private void combo_DropDownOpened(object sender, EventArgs e)
        {
            if (!this.lorvedorTofApi_.isConnected)
            {
                MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                if (sender is System.Windows.Controls.ComboBox) ((System.Windows.Controls.ComboBox)sender).IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Starts a calibration command and polls its status on a pool thread. The plugin stays
        /// disabled with a wait cursor until the wait ends.
        /// </summary>
        private void bttnVerticalBandsEnhancement_Click(object sender, RoutedEventArgs e)
        {
            if (!this.lorvedorTofApi_.isConnected)
            {
                MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The wait loop runs on a pool thread, so the UI keeps responding during up to 180
            // seconds of polling.
            ThreadPool.QueueUserWorkItem(delegate (object x)
            {
                // UI changes go through Dispatcher.Invoke because this code runs on a pool thread.
                Dispatcher.Invoke(delegate ()
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    this.IsEnabled = false;
                });

                try
                {
                    // Writing CalibWVE30 to CalibCommand starts the operation; its progress is
                    // then read from CalibStatus.
                    this.lorvedorTofApi_.writeRegister(nameof(Reg.CalibCommand), (ulong)CalibOpcode.CalibWVE30);

                    // Holds the start time; the loop gives up once 180 seconds have passed since
                    // then.
                    DateTime timeout = DateTime.Now;
                    while (true)
                    {
                        if (DateTime.Now > timeout.Add(TimeSpan.FromSeconds(180)))
                        {
                            MessageBox.Show("Timeout waiting for response", "Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // Waits 666 ms before each status read.
                        System.Threading.Thread.Sleep(666);

                        // Read errors are swallowed, and the loop retries until it succeeds or
                        // times out.
                        try
                        {
                            Register calibStatus = this.lorvedorTofApi_.readRegister(nameof(Reg.CalibStatus));

                            // A status above Finished, or Unknown, counts as failure and shows the
                            // numeric status. Finished ends the wait with success, and any other
                            // value keeps the loop polling.
                            if (calibStatus[nameof(Reg.CalibStatus.Status)] > (double)CalibStatus.Finished || calibStatus[nameof(Reg.CalibStatus.Status)] == (double)CalibStatus.Unknown)
                            {
                                MessageBox.Show(calibStatus[nameof(Reg.CalibStatus.Status)].ToString(), "Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            if (calibStatus[nameof(Reg.CalibStatus.Status)] == (double)CalibStatus.Finished)
                                break;
                        }
                        catch {}
                    }

                    Dispatcher.Invoke(delegate ()
                    {
                        this.signal("Vertical bands enhanced");
                    });
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
                finally
                {
                    // The finally block also runs after the early returns on timeout or failure,
                    // so the plugin is re-enabled on every path out of the try.
                    Dispatcher.Invoke(delegate ()
                    {
                        Mouse.OverrideCursor = null;
                        this.IsEnabled = true;
                    });
                }
            });
        }

        /// <summary>
        /// The optimization needs amplitude data, so it starts only in DistAmp or DistAmpPhase
        /// frame mode.
        /// </summary>
        private void bttnOptimizeAdcSamplePoint_Click(object sender, RoutedEventArgs e)
        {
            if (!this.lorvedorTofApi_.isConnected)
            {
                MessageBox.Show("Not connected!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Any status other than Ok from getFrameMode is shown to the user and ends the click.
            Status result = this.lorvedorTofApi_.getFrameMode(out FrameMode frameMode);
            if (result != Status.Ok)
            {
                MessageBox.Show(result.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            switch (frameMode)
            {
                case FrameMode.DistAmp:
                case FrameMode.DistAmpPhase:
                    // Runs optimizeAdcSamplePoint on a pool thread; that method disables the
                    // plugin itself.
                    ThreadPool.QueueUserWorkItem(optimizeAdcSamplePoint);
                    break;

                default:
                    MessageBox.Show("Please switch to frame mode DistAmp first.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        /// <summary>
        /// Returns the runs of consecutive indices whose count is at most limit, as inclusive
        /// (start, end) pairs. Counts [9, 2, 3, 9, 1] with limit 3 give (1, 2) and (4, 4).
        /// greyCodes.Length bounds both arrays.
        /// </summary>
        private List<Tuple<int, int>> findAreas(int[] invalidsCount, int[] greyCodes, double limit)
        {
            List<Tuple<int, int>> areas = new List<Tuple<int, int>>();
            // The outer i++ steps past the index that ended the previous run, which is either
            // above the limit or past the end.
            for (int i = 0; true; i++)
            {
                // Skips indices above the limit; reaching the end means there are no more runs.
                for (; i < greyCodes.Length && invalidsCount[i] > limit; i++) ;
                if (i >= greyCodes.Length) break;
                int j = i;
                // Extends the run while counts stay at or below the limit; i stops one past the
                // run's end, hence i - 1.
                for (; i < greyCodes.Length && invalidsCount[i] <= limit; i++) ;
                areas.Add(new Tuple<int, int>(j, i - 1));
            }
            return areas;
        }

        /// <summary>
        /// Runs the Get handlers one after another on the UI thread, dispatched from a pool thread.
        /// Dispatcher.Invoke blocks until each handler returns, so no two reads overlap.
        /// </summary>
        private void bttnGetAll_Click(object sender, RoutedEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(delegate (object z)
            {
                Dispatcher.Invoke(delegate ()
                {
                    //Input frequency
                    this.bttnGetTimClock_Click(null, null);
                });
                // The 42 ms pause runs on the pool thread between dispatches, so the UI can
                // process input between reads.
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //Illumination frequency
                    this.bttnGetModulationFrequency_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //Integration time
                    this.bttnGetIntegrationTime_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //ROI X start
                    this.bttnGetRoiStartX_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //ROI Y start
                    this.bttnGetRoiStartY_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //ROI X size
                    this.bttnGetRoiSizeX_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //ROI Y size
                    this.bttnGetRoiSizeY_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //Frame rate
                    this.bttnGetFrameRate_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //Continuous mode
                    this.bttnGetContinuousMode_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //Flip/mirror
                    this.bttnGetFlipMirror_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //Illumination power
                    this.bttnGetIlluminationPower_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                // This step writes: it sends the illumination power text read by the previous step
                // back to the device.
                Dispatcher.Invoke(delegate ()
                {
                    //Write illumination power
                    this.bttnSetIlluminationPower_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //MIXH voltage
                    this.bttnGetMixhVoltage_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //Statistics lower limit
                    this.bttnGetRoiStatisticsLimitLower_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //Statistics upper limit
                    this.bttnGetRoiStatisticsLimitUpper_Click(null, null);
                });
                System.Threading.Thread.Sleep(42);

                Dispatcher.Invoke(delegate ()
                {
                    //MetaData2
                    this.bttnGetMetadata2_Click(null, null);
                });

                // The visibility flags are read on the pool thread. Gain and binning reads run only
                // for rows currently shown.
                if (this.pluginSettings.Visibility1 == Visibility.Visible) //If gain mode on UI is shown
                {
                    System.Threading.Thread.Sleep(42);
                    Dispatcher.Invoke(delegate ()
                    {
                        //Gain mode
                        this.bttnGetGainModeOld_Click(null, null);
                    });
                }

                if (this.pluginSettings.Visibility2 == Visibility.Visible) //However if it isn't gain mode on UI
                {
                    System.Threading.Thread.Sleep(42);
                    Dispatcher.Invoke(delegate ()
                    {
                        //Gain mode
                        this.bttnGetGainMode_Click(null, null);
                    });
                }

                if (this.pluginSettings.Visibility3 == Visibility.Visible)
                {
                    System.Threading.Thread.Sleep(42);
                    Dispatcher.Invoke(delegate ()
                    {
                        //Binning
                        this.bttnGetBinning_Click(null, null);
                    });
                }
            });
        }

        /// <summary>
        /// Counts bad pixels for each of the 32 PROG_DELAY table entries, then picks the middle of
        /// the widest run of low counts. That value is written only if the run spans at least four
        /// entries; either way the counts are shown in a graph. The plugin is disabled while this
        /// runs.
        /// </summary>
        private void optimizeAdcSamplePoint(object _)
        {
            Dispatcher.Invoke(delegate ()
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                this.IsEnabled = false;
            });
            try
            {
                //Store previous delay table setting, and newly set it to 1
                Register orgDelayFt = this.lorvedorTofApi_.readRegister("ADC_DELAY_FT");
                // newDelayFt is the register changed at each step; orgDelayFt is kept for the
                // restore writes.
                Register newDelayFt = new Register(orgDelayFt);
                Register delayConfig = this.lorvedorTofApi_.readRegister("DELAY_CONFIG");
                // ADC_LATENCY is set to 1 and written before the TofCC reset. Only ADC_DELAY_FT is
                // restored later, so this change stays.
                delayConfig["ADC_LATENCY"] = 1;
                delayConfig.write();

                //Reset TofCC
                Evk7512xConfigurationHelper.resetTofCc(this.lorvedorTofApi_);

                //Step over grey codes and determine the best setting by counting invalid pixels till the number lays in the furthest 20% from the biggest/smallest number found
                int[] greyCodes = new int[] { 0x00, 0x01, 0x03, 0x02, 0x06, 0x07, 0x05, 0x04, 0x0C, 0x0D, 0x0F, 0x0E, 0x0A, 0x0B, 0x09, 0x08, 0x18, 0x19, 0x1B, 0x1A, 0x1E, 0x1F, 0x1D, 0x1C, 0x14, 0x15, 0x17, 0x16, 0x12, 0x13, 0x11, 0x10 };
                // One count per table entry, in table order.
                int[] invalidsCount = new int[greyCodes.Length];
                for (int i = 0; i < greyCodes.Length; i++)
                {
                    double val = greyCodes[i];
                    newDelayFt["PROG_DELAY"] = val;
                    newDelayFt.write();
                    // Waits 250 ms after each write before fetching a frame, and allows up to 1000
                    // ms for the frame to arrive.
                    System.Threading.Thread.Sleep(250);
                    Frame frame = this.lorvedorTofApi_.getNextFrame(TimeSpan.FromMilliseconds(1000), null, null);
                    frame = frame.retainChannel(ChannelId.DistAmp);
                    // Without exactly one DistAmp channel, the original delay is restored and the
                    // run stops.
                    if (frame.channelsCount != 1)
                    {
                        MessageBox.Show("No amplitude channel found!", "Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                        orgDelayFt.write();
                        return;
                    }

                    Channel amp = frame.channels[0];
                    amp = amp.applyThresholdLow(10);
                    invalidsCount[i] = 0;
                    double[] v = amp.getData<double>();
                    // Checks every eighth column starting at 8, in every row. Each checked pixel
                    // is compared with its left and right neighbours, so x + 1 has to lie inside
                    // the row.
                    for (int x = 8; x < amp.xRes; x += 8)
                    {
                        for (int y = 0; y < amp.yRes; y++)
                        {
                            //Check for 'ghosting' pixels
                            double v1 = v[x + y * amp.xRes];
                            // A pixel counts when it differs from the mean of its neighbours by
                            // more than 20% of the larger of the two. For example, v1 = 100 with
                            // neighbours 60 and 80 gives v2 = 70 and limit2 = 20; |70 - 100| = 30,
                            // so it counts.
                            double v2 = (v[(x + 1) + y * amp.xRes] + v[(x - 1) + y * amp.xRes]) / 2;
                            double limit2 = Math.Max(v2, v1) * 0.2;
                            if (Math.Abs(v2 - v1) > limit2)
                            {
                                invalidsCount[i]++;
                            }
                        }
                    }
                }

                //Calculate the limit for a succeess (=20% from min number)
                double limit = invalidsCount.Min() * 1.2;

                //Find areas lower than the limit and remember the start and end indexes
                List<Tuple<int, int>> areas = this.findAreas(invalidsCount, greyCodes, limit);

                //Find the best area from index start to end
                Tuple<int, int> areaBest = new Tuple<int, int>(0, 0);
                // The limit is 1.2 times the smallest count: a minimum of 50 gives 60, and a
                // minimum of 0 lets only zero counts qualify. The loop keeps the run with the
                // largest end minus start, and a tie keeps the earlier run. The start value (0, 0)
                // has length 0, so a run must cover at least two indices to replace it.
                foreach (Tuple<int, int> area in areas)
                {
                    int length = area.Item2 - area.Item1;
                    int length2 = areaBest.Item2 - areaBest.Item1;
                    if (length > length2) areaBest = area;
                }

                //Calculate the value for the middle of the best area
                int middle = (areaBest.Item2 + areaBest.Item1) / 2;
                // middle is the integer mean of start and end: run (10, 17) gives 13, and
                // greyCodes[13] becomes the candidate value.
                int greyCodeBest = greyCodes[middle];

                //Do not write to register if there was no succesful optimization, just restore the previous setting
                if (areaBest.Item2 - areaBest.Item1 + 1 < 4)
                    orgDelayFt.write();
                else
                {
                    // A run covering four or more indices is written; a run such as (10, 12) spans
                    // only three, so the original is restored instead.
                    newDelayFt["PROG_DELAY"] = greyCodeBest;
                    newDelayFt.write();
                }

                Dispatcher.Invoke(delegate ()
                {
                    //Create graph to show the user the results and the optimum for the sample point
                    string title = "Result: Grey code " + greyCodeBest.ToString() + " at index " + middle.ToString();
                    // Later checks override the title: a best run that is too narrow replaces both
                    // the result text and the no-area text.
                    if (areas.Count == 0)
                        title = "No good area found !!!";
                    if (areaBest.Item2 - areaBest.Item1 + 1 < 4)
                        title = "No area wide enough found !!!";
                    GraphSimple graph = new GraphSimple(title, "Grey code index", "Number of invalid pixels");
                    // Counts are plotted at x = 1 to 32, that is index + 1, next to a flat red
                    // line at the limit.
                    graph.showGraph("", Enumerable.Range(1, greyCodes.Length).Select(x => (double)x).ToArray(), invalidsCount.Select(x => (double)x).ToArray(), "Black");
                    graph.showGraph("Limit", Enumerable.Range(1, greyCodes.Length).Select(x => (double)x).ToArray(), Enumerable.Repeat(limit, greyCodes.Length).ToArray(), "Red");
                    // Vertical marker from the lowest count up to the limit.
                    // The series are drawn at index + 1, so the marker is too.
                    graph.showGraph("Best grey code", new double[] { middle + 1, middle + 1 }, new double[] { invalidsCount.Min(), limit }, "Blue");
                    // The x axis runs from 0 to 32 so that points 1 to 32 fit.
                    graph.setMinMaxX(0, 32);
                    Window window = new Window();
                    window.Content = graph;
                    window.Title = "Optimized ADC sample point";
                    // ShowDialog blocks inside Dispatcher.Invoke until the graph window closes, so
                    // the plugin stays disabled until then.
                    window.ShowDialog();
                });
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            finally
            {
                // Re-enables the plugin on every exit, including the early return when no
                // amplitude channel is found.
                Dispatcher.Invoke(delegate ()
                {
                    Mouse.OverrideCursor = null;
                    this.IsEnabled = true;
                });
            }
        }
        #endregion
    }
}
