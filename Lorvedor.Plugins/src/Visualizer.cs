/*
 * Hosts a WPF window that shows live camera frames in up to nine view modules and up to thirty
 * register-access modules, plus a statistics table for the region of interest. Frames from the
 * API's frameArrived event go into a queue capped at ten. A dedicated thread drains that queue: it
 * stores the temperatures and firmware string, feeds the ROI sliding window and pushes each frame
 * to every view holder. A second thread wakes on statsEvent_, merges the stored channels by
 * channel index and sequence counter, computes min, max, average and deviation inside the ROI, and
 * posts label text to the UI. A one-second timer refreshes frame rates and temperatures.
 * plugin_Loaded starts both threads and hooks the events, and plugin_Closing unhooks them, sets
 * closing_ and signals both events so the loops can end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;

using Microsoft.Win32;

using SysafenExtensions;

using LorvedorTofApiExt;
using LorvedorTofApiExt.Enums;
using LorvedorTofApiExt.Classes;
using LorvedorTofApiExt.StaticClasses;
using LorvedorTofApiExt.Interfaces;

using Lorvedor.Settings;
using Lorvedor.PluginFramework;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.PluginFramework.Interfaces;
using Lorvedor.PluginFramework.Modules;

using Frame = LorvedorTofApiExt.Classes.Frame;

namespace Lorvedor.Plugins
{


	public partial class Visualizer : Plugin, IVisualizer, IRoiBearer, IModuleHost
	{
		/// <summary>
		/// Built in plugin_Loaded rather than the constructor, so it stays null until the window
		/// has loaded.
		/// </summary>
		private PluginMenu menu_ = null;
		/// <summary>
		/// Device type values matched against the DeviceType setting in
		/// lorvedorTofApiSettingsChangedHandler to decide whether the Evk configuration menu item
		/// is shown.
		/// </summary>
		private const int Evk7512x = 12782;
		private const int Evk75027 = 12799;
		private const int Evk7512xTofCcBa = 13038;
		/// <summary>
		/// Typed view of the base pluginSettings assigned in the constructor; the cast throws if
		/// pluginSettings holds any other type and yields null before it is assigned.
		/// </summary>
		private VisualizerSettings settings 
		{ 
			get { return (VisualizerSettings)pluginSettings; }  
		}
		public override bool bringToFrontInsteadOfNewInstance { get { return false; } }
		/// <summary>
		/// Order matches gridViewHolders.Children and settings.ViewHolders, so all three lists must
		/// be changed together; every access is locked because the UI, frame and statistics threads
		/// all read it.
		/// </summary>
		private readonly List<ViewHolder> viewHolders_ = new List<ViewHolder>();
		/// <summary>
		/// Same ordering rule as viewHolders_, kept in step with gridRegisterAccesses.Children and
		/// settings.RegisterAccesses.
		/// </summary>
		private readonly List<RegisterAccess> registerAccesses_ = new List<RegisterAccess>();
		private MenuItem menuItemEvkConfiguration_ = null;
		/// <summary>
		/// Latch that limits the over-temperature dialog to one showing; gpTick clears it only when
		/// a later reading is at least 70 and below 90.
		/// </summary>
		private bool temperatureExceeded_ = false;
		/// <summary>
		/// System.Threading.Timer, so gpTick runs on a thread-pool thread, not the UI thread.
		/// </summary>
		private Timer gpTimer_ = null;
		/// <summary>
		/// Last frame processed by the frame thread; addImage hands it to a new view so the view
		/// has data before the next frame arrives. It is null until the first frame.
		/// </summary>
		private Frame frame_ = null;
		/// <summary>
		/// Polled by both worker loops; once true they leave their while loops after their next
		/// wake-up.
		/// </summary>
		private bool closing_ = false;
		private Thread threadStats_ = null;
		private Thread frameArrivedThread_ = null;
		/// <summary>
		/// Auto-reset, so each Set wakes the statistics thread for one pass; set on ROI frames, ROI
		/// or window-length changes, refreshAnalysis and closing.
		/// </summary>
		private readonly AutoResetEvent statsEvent_ = new AutoResetEvent(false);
		/// <summary>
		/// Sliding window of ROI frames, newest first, capped at max(1, slidingAverageCount).
		/// Locking this list also guards channelsStats_ and frameRefStats_.
		/// </summary>
		private readonly LinkedList<Frame> framesStats_ = new LinkedList<Frame>();
		/// <summary>
		/// Index of the same frames as framesStats_: channel position, then sequenceCounter
		/// (sorted), then frameCounter, then the channel. Entries are added and removed together
		/// with the window so both stay in step.
		/// </summary>
		private readonly OrderDictionary<int, SortedDictionary<int, Dictionary<uint, Channel>>> channelsStats_ = new OrderDictionary<int, SortedDictionary<int, Dictionary<uint, Channel>>>();
		/// <summary>
		/// Reference against which each ROI frame is checked; a frame that fails check empties the
		/// window and becomes the new reference.
		/// </summary>
		private readonly FrameRef frameRefStats_ = new FrameRef();
		/// <summary>
		/// Drag start in normalized image coordinates; (-1,-1) means no drag is in progress.
		/// </summary>
		private Point mouseDown_ = new Point(-1, -1);
		/// <summary>
		/// double.MaxValue marks "no frame yet"; gpTick shows "N.a." until all three temperatures
		/// have been set from a frame.
		/// </summary>
		private double tempIllum_ = double.MaxValue;
		private double tempSensor_ = double.MaxValue;
		private double tempGeneric_ = double.MaxValue;

		/// <summary>
		/// Filled by frameArrivedHandler and drained by frameArrivedRunFunction, both under a lock
		/// on the queue itself.
		/// </summary>
		private Queue<Frame> frameArrivedQueue_ = new Queue<Frame>();
		/// <summary>
		/// Auto-reset signal that wakes the frame thread when a frame is queued or when the window
		/// closes.
		/// </summary>
		private AutoResetEvent frameArrivedEvent_ = new AutoResetEvent(false);

		public Visualizer(LorvedorTofApi lorvedorTofApi, IPluginHost pluginHost, Dictionary<string, object> dicParent) : base(lorvedorTofApi, pluginHost)
		{
			try
			{
				// Must run before addImage and addRegisterAccess below, because those insert into
				// grids created by the markup.
				InitializeComponent();

                //----- PluginSettings must be inherited from PluginSettings class
				this.pluginSettings = new VisualizerSettings(pluginHost.masterSettings, lorvedorTofApi.settings, this.GetType().Name);
				// Makes the window's bindings read from the typed settings object.
				this.DataContext = this.settings;

				//----- load persistent data
				Dictionary<string, object> dicCfg = Settings.Settings.loadFromAppData(this.GetType());
				// Entries in dicParent replace stored values with the same key, so a caller can
				// override persisted settings.
				dicCfg.addOrReplace(dicParent);
				settings.init(dicCfg);
				settings.hookSettingChanged(new SettingChangedDelegate(localSettingChangedHandler));

				// Without a saved "ViewHolders" entry, two default views are created, one for
				// channel selection "#0: Distance" and one for "#1: Amplitude".
				List<Dictionary<string, object>> viewHolders = Settings.Settings.tryGetSetting<List<Dictionary<string, object>>>("ViewHolders", dicCfg,
 					new List<Dictionary<string, object>>() { viewHolder1, viewHolder2 });
				// Walks the saved list from the end while each addImage(null, …) inserts at index
				// 0, which restores the saved order: saved [A,B,C] inserts C, then B before it,
				// then A, giving [A,B,C]. Only the last nine entries are used, which matches
				// addImage's limit.
				for (int i = 0; i < Math.Min(9, viewHolders.Count); ++i)
				{
					this.addImage(null, viewHolders[viewHolders.Count - i - 1]);
				}
				// Restored the same way as the views, but at most the last 20 saved entries are
				// used, while the add button allows up to 30 registers.
				List<Dictionary<string, object>> registerAccesses = Settings.Settings.tryGetSetting<List<Dictionary<string, object>>>("RegisterAccesses", dicCfg,
 					new List<Dictionary<string, object>>() { registerAccess });
				for (int i = 0; i < Math.Min(20, registerAccesses.Count); ++i)
				{
					this.addRegisterAccess(null, registerAccesses[registerAccesses.Count - i - 1]);
				}
            }
			catch (Exception x)
			{
				// Any failure is only reported, so the window can open partly initialised.
				MessageBox.Show("Visualizer constructor:" + Utils.nlnl + x.Message + Utils.nlnl + x.InnerException?.Message + Utils.nlnl + x.StackTrace);
			}
		}

		/// <summary>
		/// Builds the menu, starts the timer and both worker threads, then subscribes to settings
		/// and frame events; frameArrived is hooked last, after the consumer thread is already
		/// running.
		/// </summary>
		protected override void plugin_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				menu_ = new PluginMenu(lorvedorTofApi_, this);
				menu_.addMenuItemTools();
				// The Evk configuration item's visibility is bound to
				// MenuItemEvkConfigurationVisibility, which lorvedorTofApiSettingsChangedHandler
				// sets when DeviceType changes.
				menuItemEvkConfiguration_ = menu_.addMenuItemTool(getPluginType("Evk7512xConfiguration"), getDisplayName("Evk7512xConfiguration"));
				Binding b = new Binding("MenuItemEvkConfigurationVisibility");
				b.Source = settings;
				menuItemEvkConfiguration_.SetBinding(System.Windows.UIElement.VisibilityProperty, b);

				menu_.addConfiguration();
				menu_.addMenuItemFrameModes();
				menu_.add((MenuItem)FindResource("itemSave"));
				menu_.addMenuItemProgramModeIndicator();

				gridMenu.Children.Add(menu_);

				// First tick after one second, then one tick every second.
				gpTimer_ = new System.Threading.Timer(gpTick, null, 1000, 1000);
				// New Threads are foreground threads by default, so they must end through closing_
				// or they keep the process alive.
				frameArrivedThread_ = new Thread(new ThreadStart(frameArrivedRunFunction));
				frameArrivedThread_.Name = "frameArrivedThread";
				frameArrivedThread_.Start();
				threadStats_ = new Thread(new ThreadStart(this.statsRunFunction));
				threadStats_.Name = "visualizerStatistics";
				threadStats_.Start();

				// Pre-signals the event so that the first wait after entering ROI mode returns at
				// once and fills the table immediately.
				statsEvent_.Set();
				lorvedorTofApi_.hookSettingChanged(new SettingChangedDelegate(lorvedorTofApiSettingsChangedHandler));
				pluginHost_.hookSettingChanged(new SettingChangedDelegate(masterSettingsChangedHandler));
				lorvedorTofApi_.frameArrived += new LorvedorTofApi.FrameArrivedEvent(this.frameArrivedHandler);
			}
			catch (Exception x)
			{
				MessageBox.Show("Visualizer loaded:" + Utils.nlnl + x.Message + Utils.nlnl + x.InnerException?.Message + Utils.nlnl + x.StackTrace);
			}
		}

		/// <summary>
		/// Unhooks and signals before closing the modules, so no new frames or setting changes
		/// reach them while they shut down.
		/// </summary>
		protected override void plugin_Closing(object sender, CancelEventArgs e)
		{
			pluginHost_.unhookSettingChanged(new SettingChangedDelegate(masterSettingsChangedHandler));
			lorvedorTofApi_.unhookSettingChanged(new SettingChangedDelegate(lorvedorTofApiSettingsChangedHandler));
			// Removing a freshly created delegate works because delegates compare equal by target
			// and method.
			lorvedorTofApi_.frameArrived -= new LorvedorTofApi.FrameArrivedEvent(this.frameArrivedHandler);
			// closing_ is set before the events are signalled, so the woken loops see it and exit;
			// a statistics thread sleeping outside ROI mode exits within a second.
			closing_ = true;
			frameArrivedEvent_.Set();
			statsEvent_.Set();
			// Dispose stops future ticks, but a tick that is already running still finishes.
			gpTimer_?.Dispose();

            lock (registerAccesses_)
            {
                foreach (RegisterAccess i in registerAccesses_)
				{
					i.module_Closing();
				}
            }
            lock (viewHolders_)
            {
                foreach (ViewHolder i in viewHolders_)
				{
					i.module_Closing();
				}
            }
		}

		/// <summary>
		/// Recomputes the register and view grid layouts and the window minimum size whenever the
		/// window size or state changes; many add and remove paths call it with "Width" for the
		/// same purpose.
		/// </summary>
		public void localSettingChangedHandler(string key, object value)
		{
			switch (key)
			{
				case "WindowState":
				case "Width":
				case "Height":
				{
                    // The grids do not exist until InitializeComponent has run, so the method has
                    // nothing to lay out before then.
                    if (gridRegisterAccesses == null || gridRegisterHeaders == null) return;

                    int registerCount;
                    lock (registerAccesses_)
                    {
                        registerCount = registerAccesses_.Count;
                    }

                    // One register column per 650 px of grid width, at least one and never more
                    // than there are registers: 1400 px with 5 registers gives 2 columns, and 0
                    // registers gives 1.
                    int registerColumns = Math.Max(1, Math.Min(registerCount, (int)(gridRegisterAccesses.ActualWidth / 650)));

                    // Runs synchronously on the UI thread so the grids can be changed from
                    // whichever thread raised the setting change.
                    Dispatcher.Invoke(() =>
                    {
                        gridRegisterHeaders.Columns = registerColumns;
                        gridRegisterAccesses.Columns = registerColumns;

                        // Trims the header grid to the column count but keeps at least one child;
                        // the loop below pads it with empty elements so there is one header cell
                        // per column.
                        while (gridRegisterHeaders.Children.Count > 1 && gridRegisterHeaders.Children.Count > registerColumns)
                        {
                            gridRegisterHeaders.Children.RemoveAt(gridRegisterHeaders.Children.Count - 1);
                        }
                        while (gridRegisterHeaders.Children.Count < registerColumns)
                        {
                            gridRegisterHeaders.Children.Add(new UIElement());
                        }

                        // Width-to-height ratio of the view area. At zero height it is infinite or
                        // NaN, no deviation then beats double.MaxValue, and one column is kept.
                        double dR = gridViewHolders.ActualWidth / gridViewHolders.ActualHeight;
                        int viewHolders;
                        int viewHolderColumns = 1;
                        int viewHolderRows;
                        lock (viewHolders_)
                        {
                            viewHolders = viewHolders_.Count;
                            // 5 and 7 are prime and would only fit one column, so they are laid
                            // out as 6 and 8 cells with the last cell left empty.
                            if (viewHolders == 5 || viewHolders == 7)
                            {
                                ++viewHolders;
                            }
                            if (viewHolders != 0)
                            {
                                double bestDev = double.MaxValue;
                                // Tries 1 to 4 columns that divide the count and keeps the one
                                // whose columns/rows ratio (i²/n) is closest to the area ratio: 6
                                // views at ratio 1.6 give deviations 1.43, 0.93 and 0.10 for 1, 2
                                // and 3 columns, so 3 columns by 2 rows.
                                for (int i = 1; i < 5; ++i)
                                {
                                    if (viewHolders % i == 0)
                                    {
                                        double dev = Math.Abs(dR - i / ((double)viewHolders / i));
                                        if (dev < bestDev)
                                        {
                                            bestDev = dev;
                                            viewHolderColumns = i;
                                        }
                                    }
                                }
                            }
                            gridViewHolders.Columns = viewHolderColumns;
                            // Rows come from the possibly bumped count, so 5 views on 3 columns
                            // take 2 rows.
                            viewHolderRows = (int)Math.Ceiling((double)viewHolders / viewHolderColumns);

                            // Draws 1 px separators to the right and below each cell except in the
                            // last column and the last row, so lines appear only between cells.
                            for (int i = 0; i < viewHolders_.Count; ++i)
                            {
                                int row = i / viewHolderColumns;
                                int col = i % viewHolderColumns;
                                if (row < viewHolderRows - 1 && col < viewHolderColumns - 1)
                                {
                                    viewHolders_[i].settings.Borders = new System.Windows.Thickness(0, 0, 1, 1);
                                }
                                else if (row < viewHolderRows - 1)
                                {
                                    viewHolders_[i].settings.Borders = new System.Windows.Thickness(0, 0, 0, 1);
                                }
                                else if (col < viewHolderColumns - 1)
                                {
                                    viewHolders_[i].settings.Borders = new System.Windows.Thickness(0, 0, 1, 0);
                                }
                                else
                                {
                                    viewHolders_[i].settings.Borders = new System.Windows.Thickness(0, 0, 0, 0);
                                }
                            }
                        }
                        // At least 600 px wide and 360 px per view column; the current width is
                        // raised to this minimum if it is smaller.
                        settings.MinWidth = Math.Max(600, 360 * viewHolderColumns);
                        settings.width = Math.Max(settings.MinWidth, settings.width);
                        // Height used by everything except the view grid; adding 250 px per view
                        // row gives the minimum height. With 300 px of other content and 2 rows,
                        // MinHeight is 800.
                        double nonViewHolder = ActualHeight - gridViewHolders.ActualHeight;

                        double viewHolderHeightMin = 250 * viewHolderRows;

                        settings.MinHeight = nonViewHolder + viewHolderHeightMin;

                            settings.height = Math.Max(settings.MinHeight, settings.height);
                    });
				}
				break;
				// A new window length or ROI only needs a new statistics pass, which the wake-up
				// triggers.
				case "SlidingAverageCount":
				{
					statsEvent_.Set();
				}
				break;
				case "Roi":
				{
					statsEvent_.Set();
				}
				break;
			}
		}

		/// <summary>
		/// Reacts to device changes reported by the API's settings.
		/// </summary>
		public void lorvedorTofApiSettingsChangedHandler(string key, object value)
		{
			switch (key)
			{
				case "DeviceType":
				{
					// Unboxes the new value, which throws InvalidCastException unless it is a
					// boxed int.
					int deviceType = (int)value;
					switch (deviceType)
					{
						// These two types only show the menu item; FpsProducedColor and its
						// tooltip are left as they are, while every other type resets them.
						case Evk7512x:
						case Evk7512xTofCcBa:
							settings.MenuItemEvkConfigurationVisibility = Visibility.Visible;
							break;
						case Evk75027:
							settings.MenuItemEvkConfigurationVisibility = Visibility.Collapsed;
							settings.FpsProducedColor = Brushes.White;
							settings.FpsProducedToolTip = null;
							break;
						default:
							settings.MenuItemEvkConfigurationVisibility = Visibility.Collapsed;
							settings.FpsProducedColor = Brushes.White;
							settings.FpsProducedToolTip = null;
							break;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Leaving ROI mode ends any drag, clears the ROI and empties the sliding window, so older
		/// frames do not enter statistics after a later switch back to ROI mode.
		/// </summary>
		public void masterSettingsChangedHandler(string key, object value)
		{
			switch (key)
			{
				case "ProgramMode":
				{
					ProgramMode programMode = (ProgramMode)value;
					if (programMode != ProgramMode.Roi)
					{
						mouseDown_ = new Point(-1, -1);
						setRoi(Roi.none);
						lock (framesStats_)
						{
							framesStats_.Clear();
							channelsStats_.Clear();
						}
					}
				}
				break;
			}
		}

		/// <summary>
		/// Queues at most ten frames; further frames are dropped until the frame thread catches up,
		/// so slow processing cannot grow memory. The frame thread is signalled either way.
		/// </summary>
		public void frameArrivedHandler(Frame frame)
		{
			lock (frameArrivedQueue_)
			{
				if (frameArrivedQueue_.Count < 10)
				{
					frameArrivedQueue_.Enqueue(frame);
				}
			}
			frameArrivedEvent_.Set();
		}

		#region IModuleHost implementation

		/// <summary>
		/// Lets hosted modules subscribe to this window's settings changes.
		/// </summary>
		public void hookSettingChanged(SettingChangedDelegate settingChanged)
		{
			settings.hookSettingChanged(settingChanged);
		}

		public void unhookSettingChanged(SettingChangedDelegate settingChanged)
		{
			settings.unhookSettingChanged(settingChanged);
		}

		/// <summary>
		/// Combines the base check with every view's and register's settings check; the result is
		/// true if any one of them reports an error, and errors holds all messages in that order.
		/// </summary>
		public override bool hasError(out List<string> errors)
		{
			errors = new List<string>();
			List<string> partErrors;
			bool result = base.hasError(out partErrors);
			errors.AddRange(partErrors);
			lock (viewHolders_)
			{
				foreach (ViewHolder i in viewHolders_)
				{
					result |= i.settings.hasError(out partErrors);
					errors.AddRange(partErrors);
				}
			}
			lock (registerAccesses_)
			{
				foreach (RegisterAccess i in registerAccesses_)
				{
					result |= i.settings.hasError(out partErrors);
					errors.AddRange(partErrors);
				}
			}
			return result;
		}

		#endregion

		#region IVisualizer implementation


		/// <summary>
		/// Ignored outside ROI mode and when unchanged; otherwise every view redraws so the drag
		/// start is reflected.
		/// </summary>
		public Point mouseDown { get { return mouseDown_; } set { if (settings.MasterSettings.programMode == ProgramMode.Roi) if (!Point.Equals(mouseDown_, value)) { mouseDown_ = value; lock (viewHolders_) { foreach (ViewHolder i in viewHolders_) i.updateData(); } } } }
		public Point mousePos 
        {
            get 
            {
                return settings.MousePos; 
            }
            set
            {
				// An unchanged position returns early, so views do not redraw for every mouse
				// event at the same point.
				if (Point.Equals(settings.MousePos, value)) 
                    return;

				// An invalid position during a drag is stored as value.trim() instead of being
				// discarded, so the drag still has an end point; with no drag it becomes (-1,-1),
				// meaning no pointer.
				if (value.isValid())
				    settings.MousePos = value;
				else if (mouseDown_.isValid())
                    settings.MousePos = value.trim();
                else
                    settings.MousePos = new  Point(-1, -1);

                if (settings.MasterSettings.ProgramMode == ProgramMode.Roi)
                    lock (viewHolders_)
                    {
                        foreach (ViewHolder i in viewHolders_) i.updateData();
                    }
            }
		}

		/// <summary>
		/// Converts the normalized pointer to pixels: (0.5, 0.25) on a 320×240 channel gives (160,
		/// 60). The upper bound is exclusive, so x stays below xRes; outside the range both outputs
		/// are -1.
		/// </summary>
		public void getMousePos(int xRes, int yRes, out int x, out int y)
		{
			if (settings.MousePos.X >= 0 && settings.MousePos.X < 1 && settings.MousePos.Y >= 0 && settings.MousePos.Y < 1)
			{
				x = (int)(settings.MousePos.X * xRes);
				y = (int)(settings.MousePos.Y * yRes);
			}
			else
			{
				x = y = -1;
			}
		}

		/// <summary>
		/// Finishes a drag in ROI mode: the drag start is cleared before setRoi so the views redraw
		/// without a drag rectangle, and the ROI is set from both points or cleared when either is
		/// invalid.
		/// </summary>
		public void roiDragEnd()
		{
			if (settings.MasterSettings.programMode == ProgramMode.Roi)
			{
				Point pt1 = mouseDown_;
				mouseDown_ = new Point(-1, -1);
				Point pt2 = settings.MousePos;
				if (pt1.isValid() && pt2.isValid())
				{
					setRoi(pt1.X, pt1.Y, pt2.X, pt2.Y);
				}
				else
				{
					setRoi(Roi.none);
				}
			}
		}

		public Roi getRoi()
		{
			return settings.roi;
		}

		/// <summary>
		/// A no-op when the ROI is unchanged; otherwise a valid rectangle switches the master
		/// program mode to ROI (masterSettingsChangedHandler ignores the switch to Roi), the ROI is
		/// stored and every view redraws.
		/// </summary>
		public void setRoi(double startX, double startY, double endX, double endY)
		{
			if (settings.roi.Equals(startX, startY, endX, endY))
			{
				return;
			}
			if (Roi.isValid2(startX, startY, endX, endY))
			{
				pluginHost_.masterSettings.programMode = ProgramMode.Roi;
			}
			// A new object, so the change is raised as "Roi" and saved.
			settings.roi = new Roi(startX, startY, endX, endY);
			lock (viewHolders_)
			{

				foreach (ViewHolder i in viewHolders_)
				{
					i.updateData();
				}
			}
		}

		/// <summary>
		/// Same flow as the coordinate overload; an invalid roi is stored without changing the
		/// program mode.
		/// </summary>
		public void setRoi(Roi roi)
		{
			if (settings.roi.Equals(roi))
			{
				return;
			}
			if (roi.isValid)
			{
				pluginHost_.masterSettings.programMode = ProgramMode.Roi;
			}
			settings.roi = roi;
			lock (viewHolders_)
			{

				foreach (ViewHolder i in viewHolders_)
				{
					i.updateData();
				}
			}
		}

		/// <summary>
		/// Returns the rectangle between the drag start and the pointer only while both lie inside
		/// the [0,1) image range, otherwise null.
		/// </summary>
		public Roi getDragRect()
		{
            if (mouseDown_.X >= 0 && mouseDown_.X < 1 && mouseDown_.Y >= 0 && mouseDown_.Y < 1)
			{
				if (settings.MousePos.X >= 0 && settings.MousePos.X < 1 && settings.MousePos.Y >= 0 && settings.MousePos.Y < 1)
				{
					return new Roi(mouseDown_, settings.MousePos);
				}
			}
			return null;
		}

		/// <summary>
		/// Number of frames the sliding window holds, read by the modules through IVisualizer.
		/// </summary>
		public int averageWindowLength { get { return settings.slidingAverageCount; } }

		/// <summary>
		/// Keeps all seven statistics columns at exactly count labels, one row per channel and
		/// sequence. It creates controls, so it must run on the UI thread, and count 0 hides the
		/// table.
		/// </summary>
		void addRemoveAnaChildren(int count)
		{
			// Records whether the row count changes; only then is the layout recomputed, so that
			// MinHeight accounts for the changed table height.
			bool b = (stackAnaName.Children.Count != count);
			while (stackAnaName.Children.Count < count)
			{
				Label l1 = new Label();
				l1.Height = 20;
				l1.Padding = new Thickness(0, 2, 10, 2);
				l1.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
				stackAnaName.Children.Add(l1);

				Label l3 = new Label();
				l3.Height = 20;
				l3.Padding = new Thickness(0, 2, 10, 2);
				l3.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
				// Tag holds the row's index in the position column.
				l3.Tag = stackAnaPos.Children.Count;
				stackAnaPos.Children.Add(l3);

				Label l4 = new Label();
				l4.Height = 20;
				l4.Padding = new Thickness(0, 2, 10, 2);
				l4.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
				stackAnaMin.Children.Add(l4);

				Label l5 = new Label();
				l5.Height = 20;
				l5.Padding = new Thickness(0, 2, 10, 2);
				l5.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
				stackAnaMax.Children.Add(l5);

				Label l6 = new Label();
				l6.Height = 20;
				l6.Padding = new Thickness(0, 2, 10, 2);
				l6.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
				stackAnaAvg.Children.Add(l6);

				Label l7 = new Label();
				l7.Height = 20;
				l7.Padding = new Thickness(0, 2, 10, 2);
				l7.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
				stackAnaStd.Children.Add(l7);

				Label l8 = new Label();
				l8.Height = 20;
				l8.Padding = new Thickness(0, 2, 10, 2);
				l8.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
				stackAnaSmp.Children.Add(l8);
			}

			while (stackAnaName.Children.Count > count)
			{
				stackAnaName.Children.RemoveAt(stackAnaName.Children.Count - 1);
				stackAnaPos.Children.RemoveAt(stackAnaPos.Children.Count - 1);
				stackAnaMin.Children.RemoveAt(stackAnaMin.Children.Count - 1);
				stackAnaMax.Children.RemoveAt(stackAnaMax.Children.Count - 1);
				stackAnaAvg.Children.RemoveAt(stackAnaAvg.Children.Count - 1);
				stackAnaStd.Children.RemoveAt(stackAnaStd.Children.Count - 1);
				stackAnaSmp.Children.RemoveAt(stackAnaSmp.Children.Count - 1);
			}
			if (count == 0)
			{
				gridAnalysis.Visibility = Visibility.Collapsed;
			}
			else
			{
				gridAnalysis.Visibility = Visibility.Visible;
			}
			if (b)
			{
				localSettingChangedHandler("Width", settings.width);
			}
		}

		#endregion

		#region UI control functions

		/// <summary>
		/// Runs on a timer thread each second and writes the rate and temperature strings into
		/// settings for display.
		/// </summary>
		private void gpTick(object state)
		{
			settings.FpsProduced = lorvedorTofApi_.producedFrameRateString;
			settings.FpsReceived = lorvedorTofApi_.receivedFrameRateString;
			// Until a frame has supplied all three temperatures, each is shown as "N.a.".
			if (tempIllum_ == double.MaxValue || tempSensor_ == double.MaxValue || tempGeneric_ == double.MaxValue)
			{
				settings.TempIllum = "N.a.";
				settings.TempSensor = "N.a.";
				settings.TempGeneric = "N.a.";
				settings.TempIllumColor = Brushes.White;
			}
			else
			{
				// Readings inside (-100, 150) are shown in °C and °F; 95 gives "95°C  (203°F)".
				// Readings outside that range are shown as "sensor error".
				if (tempIllum_ > -100 && tempIllum_ < 150)
				{
					settings.TempIllum = (tempIllum_).ToString("F0") + "°C  (" + (1.8 * tempIllum_ + 32).ToString("F0") + "°F)";
					if (tempIllum_ >= 90)
					{
						settings.TempIllumColor = Brushes.Orange;
						// temperatureExceeded_ is set before the blocking dialog, so ticks that
						// fire on other timer threads while it is open do not show a second one.
						// Outside ROI mode, OK sets the integration time to 100, Cancel leaves it,
						// and a failed write is reported.
						if (!temperatureExceeded_ && settings.MasterSettings.programMode != ProgramMode.Roi)
						{
							temperatureExceeded_ = true;
							if (MessageBox.Show("The temperature is dangerously high." + Utils.nl + "Automatically setting the integration time to a save value (100µs).", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
							{
								try
								{
									lorvedorTofApi_.setIntegrationTime(100);
								}
								catch (Exception exc)
								{
									MessageBox.Show(exc.Message, "COULD NOT REDUCE INTEGRATION TIME!", MessageBoxButton.OK, MessageBoxImage.Error);
								}
							}
						}
					}
					else if (tempIllum_ != 255 && tempIllum_ >= 70)
					{
						temperatureExceeded_ = false;
						settings.TempIllumColor = Brushes.Orange;
					}
					else
					{
						settings.TempIllumColor = Brushes.White;
					}
				}
				else
				{
					settings.TempIllum = "sensor error";
					settings.TempIllumColor = Brushes.Orange;
				}
				if (tempSensor_ > -100 && tempSensor_ < 150)
				{
					settings.TempSensor = (tempSensor_).ToString("F0") + "°C  (" + (1.8 * tempSensor_ + 32).ToString("F0") + "°F)";
				}
				else
				{
					settings.TempSensor = "sensor error";
				}
				if (tempGeneric_ > -100 && tempGeneric_ < 150)
				{
					settings.TempGeneric = (tempGeneric_).ToString("F0") + "°C  (" + (1.8 * tempGeneric_ + 32).ToString("F0") + "°F)";
				}
				else
				{
					settings.TempGeneric = "sensor error";
				}
			}
		}

		/// <summary>
		/// Adds a view at the front with default settings.
		/// </summary>
		private void bttnAddImage_Click(object sender, RoutedEventArgs e)
		{
			addImage(null, new Dictionary<string, object>());
		}

		/// <summary>
		/// Inserts a new view right after afterThis, at index 0 when afterThis is null, or at the
		/// end when it is not found: with [A,B,C] and afterThis B, i becomes 2 and the new view
		/// goes between B and C. The grid, list and settings list get the same index.
		/// </summary>
		public void addImage(ViewHolder afterThis, Dictionary<string, object> dic)
		{
            ViewHolder newViewHolder;
			lock (viewHolders_)
			{
				// Nine views at most; a request beyond that only shows a message.
				if (viewHolders_.Count >= 9)
				{
					MessageBox.Show("A maximum of 9 views is allowed. Sorry.");
					return;
				}

				newViewHolder = new ViewHolder(lorvedorTofApi_, this, this, dic);
				int i = 0;
				if (afterThis != null)
				{
					foreach (ViewHolder v in viewHolders_)
					{
						++i;
						if (v == afterThis) 
							break;
					}
				}
                gridViewHolders.Children.Insert(i, newViewHolder);
				viewHolders_.Insert(i, newViewHolder);
				settings.ViewHolders.Insert(i, newViewHolder.settings);
			}
			// Done outside the lock with the last frame, which is null before any frame has
			// arrived.
			newViewHolder.setData(frame_);
			localSettingChangedHandler("Width", settings.width);
		}

		private void bttnAddRegisterAccess_Click(object sender, RoutedEventArgs e)
		{
			addRegisterAccess(null, new Dictionary<string, object>());
		}

		/// <summary>
		/// Same insertion rule as addImage, with a limit of 30 registers.
		/// </summary>
		public void addRegisterAccess(RegisterAccess afterThis, Dictionary<string, object> dic)
		{
			lock (registerAccesses_)
			{
				if (registerAccesses_.Count >= 30)
				{
					MessageBox.Show("A maximum of 30 registers is allowed. Sorry.");
					return;
				}

				int i = 0;
                if (afterThis != null)
                {
                    foreach (RegisterAccess r in registerAccesses_)
                    {
                        ++i;
                        if (r == afterThis) break;
                    }
                }
				var registerAccess = new RegisterAccess(lorvedorTofApi_, this, dic);
				this.gridRegisterAccesses.Children.Insert(i, registerAccess);
				registerAccesses_.Insert(i, registerAccess);
				settings.RegisterAccesses.Insert(i, registerAccess.settings);
			}
			localSettingChangedHandler("Width", settings.width);
		}

		/// <summary>
		/// Matches exact types only, so a subclass returns -1, as does an element that is not in
		/// the list.
		/// </summary>
		public int getIndex(UIElement element)
		{
			int i = 0;
			if (element.GetType() == typeof(RegisterAccess))
			{
				lock (registerAccesses_)
				{
					foreach (RegisterAccess r in registerAccesses_)
					{
						if (r == element)
						{
							return i;
						}
						++i;
					}
				}
			}
			else if (element.GetType() == typeof(ViewHolder))
			{
				lock (viewHolders_)
				{
					foreach (ViewHolder v in viewHolders_)
					{
						if (v == element)
						{
							return i;
						}
						++i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Lets the module shut down first, then removes it from its grid, list and settings list
		/// under the matching lock, and finally relays out the window.
		/// </summary>
		public void closeModule(Module module)
		{
			module.module_Closing();
			if (module.GetType() == typeof(RegisterAccess))
			{
				RegisterAccess registerAccess = module as RegisterAccess;
				lock (registerAccesses_)
				{
					this.gridRegisterAccesses.Children.Remove(registerAccess);
					registerAccesses_.Remove(registerAccess);
					settings.RegisterAccesses.Remove(registerAccess.settings);
				}
			}
			else if (module.GetType() == typeof(ViewHolder))
			{
				ViewHolder viewHolder = module as ViewHolder;
				lock (viewHolders_)
				{
					this.gridViewHolders.Children.Remove(viewHolder);
					settings.ViewHolders.Remove(viewHolder.settings);
					viewHolders_.Remove(viewHolder);
				}
			}
			localSettingChangedHandler("Width", settings.width);
		}

		/// <summary>
		/// Creates a copy from the module's persistent dictionary and inserts it directly after the
		/// source.
		/// </summary>
		public void cloneModule(Module module)
		{
			if (module.GetType() == typeof(RegisterAccess))
			{
				RegisterAccess r = (RegisterAccess)module;
				addRegisterAccess(r, r.settings.getPersistentDic());
			}
			else if (module.GetType() == typeof(ViewHolder))
			{
				ViewHolder v = (ViewHolder)module;
				addImage(v, v.settings.getPersistentDic());
			}
			localSettingChangedHandler("Width", settings.width);
		}

		public void showDeviceInfo()
		{
			pluginHost_.showDeviceInfo();
		}
		public object openPlugin(Type type, Object lorvedorTofApi, Dictionary<string, object> dicParent)
		{
			return pluginHost_.openPlugin(type, lorvedorTofApi, dicParent);
		}
		#endregion

		#region Controls

		/// <summary>
		/// Clears the field to 0 so that no stale value is shown, then reads the device on a pool
		/// thread to keep the UI responsive. Results go back through the Dispatcher and flash the
		/// border green for 2 s, or red for 3 s with an error popup.
		/// </summary>
		private void bttnGetIntegrationTime_Click(object sender, RoutedEventArgs e)
		{
			settings.integrationTime = 0;

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				try
				{
					uint time = lorvedorTofApi_.getIntegrationTime();
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;
						settings.integrationTime = (int)time;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(2)));
						// A new brush is created for each animation because a brush that may be
						// frozen cannot be animated.
						borderIntegrationTime.BorderBrush = new SolidColorBrush();
						borderIntegrationTime.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbIntegrationTime;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(3)));
						borderIntegrationTime.BorderBrush = new SolidColorBrush();
						borderIntegrationTime.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		/// <summary>
		/// Return applies the value; the set handler does not use its arguments, so nulls are
		/// passed.
		/// </summary>
		private void tbIntegrationTime_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				bttnSetIntegrationTime_Click(null, null);
			}
		}

		/// <summary>
		/// Rejects input that fails validation; otherwise the device write happens on a pool
		/// thread.
		/// </summary>
		private void bttnSetIntegrationTime_Click(object sender, RoutedEventArgs e)
		{
			string errorString;
			if (hasError("IntegrationTime", out errorString))
			{
				MessageBox.Show("Enter a valid integration time, please.", errorString, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				int time = settings.integrationTime;
				// 0 is the value the Get button shows while reading, so it is treated as unset and
				// nothing is written.
				if (time == 0) return;
				try
				{
					// The signed value is cast to uint for the API.
					lorvedorTofApi_.setIntegrationTime((uint)time);
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderIntegrationTime.BorderBrush = new SolidColorBrush();
						borderIntegrationTime.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbIntegrationTime;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderIntegrationTime.BorderBrush = new SolidColorBrush();
						borderIntegrationTime.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		/// <summary>
		/// Same pattern as the integration time: 0 while reading, then the device value or an
		/// error.
		/// </summary>
		private void bttnGetFrameRate_Click(object sender, RoutedEventArgs e)
		{
			settings.frameRate = 0;

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				try
				{
					float frameRate = lorvedorTofApi_.getFrameRate();
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;
						settings.frameRate = frameRate;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderFrameRate.BorderBrush = new SolidColorBrush();
						borderFrameRate.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbFrameRate;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderFrameRate.BorderBrush = new SolidColorBrush();
						borderFrameRate.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		private void tbFrameRate_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				bttnSetFrameRate_Click(null, null);
			}
		}

		private void bttnSetFrameRate_Click(object sender, RoutedEventArgs e)
		{
			string errorString;
			if (hasError("FrameRate", out errorString))
			{
				MessageBox.Show("Enter a valid frame rate, please.", errorString, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				float rate = settings.frameRate;
				// 0 means unset and is not written.
				if (rate == 0) return;
				try
				{
					lorvedorTofApi_.setFrameRate(rate);
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderFrameRate.BorderBrush = new SolidColorBrush();
						borderFrameRate.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbFrameRate;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderFrameRate.BorderBrush = new SolidColorBrush();
						borderFrameRate.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		/// <summary>
		/// float.MinValue marks "reading" until the device answers.
		/// </summary>
		private void bttnGetDistOffset_Click(object sender, RoutedEventArgs e)
		{
			settings.distOffset = float.MinValue;

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				try
				{
					float offset = lorvedorTofApi_.getGlobalOffset();
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;
						settings.distOffset = offset;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderDistOffset.BorderBrush = new SolidColorBrush();
						borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbDistOffset;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderDistOffset.BorderBrush = new SolidColorBrush();
						borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		private void tbDistOffset_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				bttnSetDistOffset_Click(null, null);
			}
		}

		private void bttnSetDistOffset_Click(object sender, RoutedEventArgs e)
		{
			string errorString;
			if (hasError("DistOffset", out errorString))
			{
				MessageBox.Show("Enter a valid distance offset, please.", errorString, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				float offset = settings.distOffset;
				// float.MinValue, which the Get button sets first and which is the default, is
				// skipped as unset.
				if (offset == float.MinValue) return;
				try
				{
					lorvedorTofApi_.setGlobalOffset(offset);
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderDistOffset.BorderBrush = new SolidColorBrush();
						borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbDistOffset;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderDistOffset.BorderBrush = new SolidColorBrush();
						borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		/// <summary>
		/// The device reports hertz and the field shows megahertz: 24000000 becomes 24.
		/// </summary>
		private void bttnGetModulationFrequency_Click(object sender, RoutedEventArgs e)
		{
			settings.modulationFrequency = 0;

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				try
				{
					uint frequency = lorvedorTofApi_.getModulationFrequency();
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;
						settings.modulationFrequency = frequency / 1000000.0;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderModulationFrequency.BorderBrush = new SolidColorBrush();
						borderModulationFrequency.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbModulationFrequency;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderModulationFrequency.BorderBrush = new SolidColorBrush();
						borderModulationFrequency.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		private void tbModulationFrequency_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				bttnSetModulationFrequency_Click(null, null);
			}
		}

		private void bttnSetModulationFrequency_Click(object sender, RoutedEventArgs e)
		{
			string errorString;
			if (hasError("ModulationFrequency", out errorString))
			{
				MessageBox.Show("Enter a valid modulation frequency, please.", errorString, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				double freq = settings.modulationFrequency;
				if (freq == 0) return;
				// Converted back to hertz, so 24.5 becomes 24500000; the cast truncates toward
				// zero and drops any fractional hertz.
				uint freq_uint = (uint)(freq * 1000000);
				try
				{
					lorvedorTofApi_.setModulationFrequency(freq_uint);
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderModulationFrequency.BorderBrush = new SolidColorBrush();
						borderModulationFrequency.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbModulationFrequency;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderModulationFrequency.BorderBrush = new SolidColorBrush();
						borderModulationFrequency.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		private void bttnGetIllumPower_Click(object sender, RoutedEventArgs e)
		{
			// -1 marks "reading" and is also the value the set handler skips.
			settings.illuminationPower = -1;

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				try
				{
					// The power is the single field of the "IllPower" register.
					Register regIllumPower = lorvedorTofApi_.readRegister("IllPower");
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;
						settings.illuminationPower = (int)regIllumPower.firstAndOnlyField;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderIllumPower.BorderBrush = new SolidColorBrush();
						borderIllumPower.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbIllumPower;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderIllumPower.BorderBrush = new SolidColorBrush();
						borderIllumPower.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}

		private void tbIllumPower_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				bttnSetIllumPower_Click(null, null);
			}
		}

		private void bttnSetIllumPower_Click(object sender, RoutedEventArgs e)
		{
			string errorString;
			if (hasError("IlluminationPower", out errorString))
			{
				MessageBox.Show("Enter a valid illumination power, please.", errorString, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
			{
				int ip = settings.illuminationPower;
				if (ip == -1) return;
				try
				{
					// Written as a one-element value array to the same register.
					lorvedorTofApi_.writeRegister("IllPower", new double[] { ip });
					Dispatcher.Invoke(new Action(delegate()
					{
						popupError.IsOpen = false;

						ColorAnimation animation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderIllumPower.BorderBrush = new SolidColorBrush();
						borderIllumPower.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
				catch (Exception exc)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						popupErrorText.Text = exc.Message;
						popupError.PlacementTarget = tbIllumPower;
						popupError.IsOpen = true;

						ColorAnimation animation = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						borderIllumPower.BorderBrush = new SolidColorBrush();
						borderIllumPower.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
					}));
				}
			}));
		}
		#endregion
		/// <summary>
		/// Lets modules request a new statistics pass without waiting for a frame.
		/// </summary>
		public void refreshAnalysis()
		{
			statsEvent_.Set();
		}

		/// <summary>
		/// Takes one frame at a time under the lock and processes it outside, so
		/// frameArrivedHandler is never blocked during processing. An empty queue waits up to 5 s,
		/// so closing_ is rechecked even without a signal.
		/// </summary>
		private void frameArrivedRunFunction()
		{
			while (!closing_)
			{
				Frame frame = null;
				lock (frameArrivedQueue_)
				{
					if (frameArrivedQueue_.Count > 0)
					{
						frame = frameArrivedQueue_.Dequeue();
					}
				}
				if (frame != null)
				{
					processFrame(frame);
				}
				else
				{
					frameArrivedEvent_.WaitOne(5000);
				}
			}
		}

		private void processFrame(Frame frame)
		{
			// Written on the frame thread and read by addImage and gpTick without locking.
			frame_ = frame;

			tempIllum_ = frame.ledTemp;
			tempSensor_ = frame.mainTemp;
			tempGeneric_ = frame.genericTemp;

			settings.FwVersion = "v" + frame.firmwareVersionMajor + "." + frame.firmwareVersionMinor + "." + frame.firmwareVersionNonFunc;

			// The sliding window is fed only in ROI mode; views get the frame in every mode.
			if (settings.MasterSettings.programMode == ProgramMode.Roi)
			{
				lock (framesStats_)
				{
					// A frame that does not match the reference starts a fresh window with itself
					// as the new reference.
					if (!frameRefStats_.check(frame))
					{
						framesStats_.Clear();
						channelsStats_.Clear();
						frameRefStats_.reset(frame);
					}

					// A frame already in the window with the same frameCounter is removed first,
					// so a repeated frame replaces its older copy.
					Frame frameToRemove = null;
					foreach (Frame i in framesStats_)
					{
						if (i.frameCounter == frame.frameCounter)
						{
							frameToRemove = i;
							break;
						}
					}
					// Removes that duplicate, then the oldest frames, until fewer than max(1,
					// slidingAverageCount) remain, so the window holds at most that many after
					// AddFirst. With length 3 and [f5,f4,f3], f3 goes out and f6 gives [f6,f5,f4].
					do
					{
						if (frameToRemove != null)
						{
							framesStats_.Remove(frameToRemove);
							// Channels are keyed by their position in the frame; Inv channels were
							// never added, so they are skipped here too.
							for (int i = 0; i < frameToRemove.channels.Count; ++i)
							{
								if (frameToRemove.channels[i].id != ChannelId.Inv)
								{
									var channels = channelsStats_[i];
									var channels2 = channels[frameToRemove.channels[i].sequenceCounter];
									channels2.Remove(frameToRemove.frameCounter);
									// Empty inner dictionaries are pruned, so the statistics
									// thread never sees a sequence or channel with no data.
									if (channels2.Count == 0)
									{
										channels.Remove(frameToRemove.channels[i].sequenceCounter);
									}
									if (channels.Count == 0)
									{
										channelsStats_.Remove(i);
									}
								}
							}
						}

						frameToRemove = null;
						if (framesStats_.Count >= Math.Max(1, settings.slidingAverageCount))
						{
							frameToRemove = framesStats_.Last.Value;
						}
					} while (frameToRemove != null);

					// Stores each non-Inv channel under its position, sequence counter and frame
					// counter, creating the missing levels; an existing frameCounter entry is not
					// overwritten.
					framesStats_.AddFirst(frame);
					for (int j = 0; j < frame.channels.Count; j++)
					{
						if (frame.channels[j].id != ChannelId.Inv)
						{
							if (channelsStats_.Contains(j))
							{
								if (channelsStats_[j].ContainsKey(frame.channels[j].sequenceCounter))
								{
									if (!channelsStats_[j][frame.channels[j].sequenceCounter].ContainsKey(frame.frameCounter))
									{
										channelsStats_[j][frame.channels[j].sequenceCounter].Add(frame.frameCounter, frame.channels[j]);
									}
								}
								else
								{
									channelsStats_[j].Add(frame.channels[j].sequenceCounter, new Dictionary<uint, Channel>() { { frame.frameCounter, frame.channels[j] } });
								}
							}
							else
							{
								Dictionary<uint, Channel> newChannel = new Dictionary<uint, Channel>() { { frame.frameCounter, frame.channels[j] } };
								SortedDictionary<int, Dictionary<uint, Channel>> newChannelSequence = new SortedDictionary<int, Dictionary<uint, Channel>>() { { frame.channels[j].sequenceCounter, newChannel } };
								channelsStats_.Add(j, newChannelSequence);
							}
						}
					}

				}
				// Wakes the statistics thread once the window has changed.
				statsEvent_.Set();
			}

			lock (viewHolders_)
			{
				foreach (ViewHolder viewHolder in viewHolders_)
				{
					viewHolder.setData(frame);
				}
			}
		}

		/// <summary>
		/// Outside ROI mode it checks once a second; in ROI mode it waits for a signal, snapshots
		/// the window under the lock, computes statistics outside the lock and posts the results to
		/// the UI.
		/// </summary>
		private void statsRunFunction()
		{
			DateTime tLastFrame = DateTime.Now;
			while (!closing_)
			{
				if (settings.MasterSettings.programMode != ProgramMode.Roi)
				{
					Thread.Sleep(1000);
					continue;
				}

				bool b = false;
				while (!closing_)
				{
					// b keeps a signal seen earlier, so a wake-up that is deferred by the throttle
					// below is not lost.
					b |= statsEvent_.WaitOne(5000);

					// Throttles passes to one per (frames - 1) × 10 ms, clamped to 0..4000 ms
					// since the last pass: 51 frames allow a pass every 500 ms, and 401 or more
					// every 4 s.
					if (b && DateTime.Now > tLastFrame.Add(TimeSpan.FromMilliseconds(Math.Max(0, Math.Min(4000, (framesStats_.Count - 1) * 10)))))
					{
						break;
					}
				}
				if (closing_) break;
				tLastFrame = DateTime.Now;

				// Reads the ROI once, so the whole pass uses one rectangle even if the user
				// changes it meanwhile.
				Roi roi = settings.roi;
				if (!roi.isValid)
				{
					Dispatcher.Invoke(new Action(delegate()
					{
						addRemoveAnaChildren(0);
					}));
					continue;
				}
				// Snapshot of the channel lists; copying under the lock lets the heavy math below
				// run without blocking the frame thread.
				OrderDictionary<int, SortedDictionary<int, List<Channel>>> channelsStats = new OrderDictionary<int, SortedDictionary<int, List<Channel>>>();
				lock (framesStats_)
				{
					// With nothing stored the table is cleared; continue leaves the lock block,
					// which releases the lock.
					if (channelsStats_.Count == 0)
					{
						Dispatcher.Invoke(new Action(delegate()
						{
							addRemoveAnaChildren(0);
						}));
						continue;
					}
					foreach (DictionaryEntry i in channelsStats_)
					{
						int channelId = (int)i.Key;
						foreach (var j in (SortedDictionary<int, Dictionary<uint, Channel>>)i.Value)
						{
							int sequCounter = j.Key;
							if (channelsStats.Contains(channelId))
							{
								if (channelsStats[channelId].ContainsKey(sequCounter))
								{
									channelsStats[channelId][sequCounter].AddRange(j.Value.Values.ToList());
								}
								else
								{
									channelsStats[channelId].Add(sequCounter, j.Value.Values.ToList());
								}
							}
							else
							{
								SortedDictionary<int, List<Channel>> newSequence = new SortedDictionary<int, List<Channel>>() { { sequCounter, j.Value.Values.ToList() } };
								channelsStats.Add(channelId, newSequence);
							}
						}
					}
				}

                List<string> anaNameStrings = new List<string>();
				List<string> anaPosStrings = new List<string>();
				List<string> anaMinStrings = new List<string>();
				List<string> anaMaxStrings = new List<string>();
				List<string> anaAvgStrings = new List<string>();
				List<string> anaStdStrings = new List<string>();
				List<string> anaSmpStrings = new List<string>();
				foreach (DictionaryEntry i in channelsStats)
				{
					SortedDictionary<int, List<Channel>> sequence = (SortedDictionary<int, List<Channel>>)i.Value;

					// The first stored channel's resolution converts the normalized ROI to pixel
					// bounds for the whole channel position.
					Channel channelFirst = sequence.First().Value.First();
                    roi.calcAbsolute(channelFirst.xRes, channelFirst.yRes, out int minX, out int minY, out int maxX, out int maxY);

					int j;
					foreach (var kv in sequence)
					{
						j = kv.Key;
						List<Channel> channels = kv.Value;

						if (channels.Count > 0)
						{
							// The name gets a " (seq n)" suffix only for non-zero sequence
							// counters.
							anaNameStrings.Add(channels[0].id.ToString() + ((j == 0) ? "" : " (seq " + j + ")"));
						}

						if (!roi.isValid)
						{
							if (anaPosStrings.Count == 0)
							{
								anaPosStrings.Add("(Click or drag image for ROI)");
							}
							else
							{
								anaPosStrings.Add("");
							}
						}
						else if (minX == maxX && minY == maxY)
						{
							// A one-pixel ROI is shown as "1px (x,y)".
							anaPosStrings.Add("1px (" + minX + "," + minY + ")");
						}
						else
						{
							// Bounds are inclusive: x 10..19 and y 5..7 give "10x3px
							// (10,5)-(19,7)".
							anaPosStrings.Add((maxX - minX + 1) + "x" + (maxY - minY + 1) + "px (" + minX + "," + minY + ")-(" + maxX + "," + maxY + ")");
						}
						channels = Channel.cutToRoi(channels, minX, minY, maxX, maxY);

						double avg, std;
						int smpCount;
                        Channel.getAvgStd(channels, out avg, out std, out smpCount);
                        Channel.getMinMax(channels, out double? min, out double? max);
                        // The average needs one sample; min, max and deviation are shown only from
                        // two samples on, otherwise they stay blank.
                        if (smpCount > 0)
						{
							anaAvgStrings.Add(LorvedorTofApiExt.StaticClasses.Pix.toString(avg));
							if (smpCount > 1)
							{
								anaMinStrings.Add(LorvedorTofApiExt.StaticClasses.Pix.toString(min.Value));
								anaMaxStrings.Add(LorvedorTofApiExt.StaticClasses.Pix.toString(max.Value));
								anaStdStrings.Add(LorvedorTofApiExt.StaticClasses.Pix.toString(std));
							}
							else
							{
								anaMinStrings.Add("");
								anaMaxStrings.Add("");
								anaStdStrings.Add("");
							}
						}
						else
						{
							anaMinStrings.Add("");
							anaMaxStrings.Add("");
							anaAvgStrings.Add("");
							anaStdStrings.Add("");
						}

						// Pixels per frame in the ROI. The sample count is compared with that
						// times the frame count: a 10×3 ROI over 4 frames with 96 samples shows
						// "96 (4 x 30, 80% valid)".
						int allCount = roi.isValid ? (maxX - minX + 1) * (maxY - minY + 1) : channelFirst.xRes * channelFirst.yRes;
						if (smpCount == allCount * channels.Count)
						{
							anaSmpStrings.Add(smpCount + " (" + channels.Count + " x " + allCount + ")");
						}
						else
						{
							anaSmpStrings.Add(smpCount + " (" + channels.Count + " x " + allCount + ", " + (100.0 * smpCount / channels.Count / allCount).ToString("G4") + "% valid)");
						}
					}
				}
				// BeginInvoke lets this thread continue without waiting for the UI; the label rows
				// are resized first and then filled row by row.
				Dispatcher.BeginInvoke(new Action(delegate()
				{
					addRemoveAnaChildren(anaNameStrings.Count);
					for (int i = 0; i < anaNameStrings.Count; ++i)
					{
						((Label)stackAnaName.Children[i]).Content = anaNameStrings[i];
						((Label)stackAnaPos.Children[i]).Content = anaPosStrings[i];
						((Label)stackAnaMin.Children[i]).Content = anaMinStrings[i];
						((Label)stackAnaMax.Children[i]).Content = anaMaxStrings[i];
						((Label)stackAnaAvg.Children[i]).Content = anaAvgStrings[i];
						((Label)stackAnaStd.Children[i]).Content = anaStdStrings[i];
						((Label)stackAnaSmp.Children[i]).Content = anaSmpStrings[i];
					}
				}));
			}
		}

		/// <summary>
		/// Lays the window out first, then renders it through a VisualBrush into a 96 dpi Pbgra32
		/// bitmap the size of RenderSize.
		/// </summary>
		private RenderTargetBitmap getScreenshot()
		{
			UpdateLayout();
			InvalidateVisual();
			RenderTargetBitmap img = new RenderTargetBitmap((int)RenderSize.Width, (int)RenderSize.Height, 96, 96, PixelFormats.Pbgra32);
			VisualBrush vb = new VisualBrush(this);
			DrawingVisual dv = new DrawingVisual();
			using (DrawingContext dc = dv.RenderOpen())
			{
				dc.DrawRectangle(vb, null, new Rect(new Point(), new Point(RenderSize.Width, RenderSize.Height)));
			}
			img.Render(dv);
			return img;
		}

		/// <summary>
		/// The image is encoded before the dialog opens; cancelling discards it.
		/// </summary>
		private void itemSavePng_Click(object sender, RoutedEventArgs e)
		{
			RenderTargetBitmap img = getScreenshot();

			PngBitmapEncoder png = new PngBitmapEncoder();
			png.Frames.Add(BitmapFrame.Create(img));

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Png (*.png)|*.png";
			if (dlg.ShowDialog() == true)
			{
				using (var stream = File.Create(dlg.FileName))
				{
					png.Save(stream);
				}
			}
		}

		/// <summary>
		/// Writes one colour-mapped PNG per channel of the current frame, named "&lt;name&gt;
		/// #&lt;index&gt; &lt;id&gt; (&lt;min&gt;-&lt;max&gt;).png", with the range left out for
		/// Inv channels.
		/// </summary>
		private void itemSavePngOrig_Click(object sender, RoutedEventArgs e)
		{
			Frame frame = lorvedorTofApi_.getCurrentFrame();
			if (frame == null)
			{
				MessageBox.Show("No frame there to save", "No frame", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Image (*.png)|*.png";
			// The chosen name itself is never written, only names derived from it, so the
			// overwrite prompt is turned off.
			dlg.OverwritePrompt = false;
			if (dlg.ShowDialog() == true)
			{
				string fileName = dlg.FileName;
				// A lowercase ".png" is stripped before the suffixes are added; the comparison is
				// case-sensitive, so ".PNG" stays in the name.
				if (fileName.EndsWith(".png"))
				{
					fileName = fileName.Substring(0, fileName.Length - 4);
				}
				for (int i = 0; i < frame.channels.Count; i++)
				{
					MinMaxRange range = frame.channels[i].initMinMaxRange();
					var bmp = frame.channels[i].generateBmp(ColorPalette.BWR, range, null);

					string fileEnd;
					if (frame.channels[i].id == LorvedorTofApiExt.Enums.ChannelId.Inv)
					{
						fileEnd = " #" + i +" " + frame.channels[i].id +".png";
					}
					else
					{
						var unit = frame.channels[i].unit;
						fileEnd = " #" + i +" " + frame.channels[i].id + " (" + LorvedorTofApiExt.StaticClasses.Pix.toString(range.min<double>(), unit) + "-" + LorvedorTofApiExt.StaticClasses.Pix.toString(range.max<double>(), unit) + ").png";
					}
					bmp.Save(fileName + fileEnd, System.Drawing.Imaging.ImageFormat.Png);
					bmp.Dispose();
				}
			}
		}

		private void tb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			((TextBox)sender)?.SelectAll();
		}

		/// <summary>
		/// Locking the button prevents overlapping requests. TryEnter runs on the UI thread and
		/// Exit runs in the BeginInvoke callback on the same UI thread, as Monitor requires.
		/// </summary>
		private void bttnGetFrame_Click(object sender, RoutedEventArgs e)
		{
			if (Monitor.TryEnter(sender))
			{
				((Button)sender).IsEnabled = false;
				ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
				{
					LorvedorTofApiExt.C.Status status = lorvedorTofApi_.getFrame(500);
					Dispatcher.BeginInvoke(new Action(delegate()
					{
						if (status != LorvedorTofApiExt.C.Status.OK)
						{
							popupErrorText.Text = status.ToString();
							popupError.PlacementTarget = (Button)sender;
							popupError.IsOpen = true;
						}
						else
						{
							popupInfoText.Text = "Got frame";
							popupInfo.PlacementTarget = (Button)sender;
							popupInfo.IsOpen = true;
						}
						Monitor.Exit(sender);
						((Button)sender).IsEnabled = true;
					}));
				}));
			}
		}

		/// <summary>
		/// On a pool thread, checks that the device is not in video mode and then writes the
		/// software trigger: through the TriggerMode and SoftwareTrigger registers when
		/// isP100Device is true, otherwise through fields of Mode0. A failure is shown in the error
		/// popup.
		/// </summary>
		private void bttnTriggerFrame_Click(object sender, RoutedEventArgs e)
		{
			((Button)sender).IsEnabled = false;
			try
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
				{
					if (Monitor.TryEnter(sender))
					{
						try
						{
							if (LorvedorTofApi.isP100Device((ushort)lorvedorTofApi_.settings.DeviceType))
							{
								Register regTriggerMode = lorvedorTofApi_.readRegister("TriggerMode");
								if (regTriggerMode["TriggerMode"] == 0)
								{
									throw new Exception("Video mode active!");
								}
								Register regSoftwareTrigger = lorvedorTofApi_.readRegister("SoftwareTrigger");
								regSoftwareTrigger["SoftwareTrigger"] = 1;
								regSoftwareTrigger.write();
								Dispatcher.BeginInvoke(new Action(delegate()
								{
									popupInfoText.Text = "Triggered";
									popupInfo.PlacementTarget = (Button)sender;
									popupInfo.IsOpen = true;
								}));
							}
							else
							{
								Register mode0Register = lorvedorTofApi_.readRegister("Mode0");
								if (mode0Register["VideoMode"] > 0)
								{
									throw new Exception("Video mode active!");
								}
								mode0Register["SoftwareTrigger"] = 1;
								mode0Register.write();
								Dispatcher.BeginInvoke(new Action(delegate()
								{
									popupInfoText.Text = "Triggered";
									popupInfo.PlacementTarget = (Button)sender;
									popupInfo.IsOpen = true;
								}));
							}
						}
						catch (Exception exc)
						{
							Dispatcher.BeginInvoke(new Action(delegate()
							{
								popupErrorText.Text = exc.Message;
								popupError.PlacementTarget = (Button)sender;
								popupError.IsOpen = true;
							}));
						}
						finally
						{
							Monitor.Exit(sender);
						}
					}
				}));
			}
			finally
			{
				((Button)sender).IsEnabled = true;
			}
		}

		/// <summary>
		/// Flips video mode: TriggerMode alternates between 0 and 2 when isP100Device is true,
		/// otherwise VideoMode in Mode0 alternates between 0 and 1. The button text is then taken
		/// from the register object after the write.
		/// </summary>
		private void bttnToggleVideoMode_Click(object sender, RoutedEventArgs e)
		{
			((Button)sender).IsEnabled = false;
			try
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
				{
					if (Monitor.TryEnter(sender))
					{
						try
						{
							if (LorvedorTofApi.isP100Device((ushort)lorvedorTofApi_.settings.DeviceType))
							{
								Register regTriggerMode = lorvedorTofApi_.readRegister("TriggerMode");
								regTriggerMode["TriggerMode"] = (regTriggerMode["TriggerMode"] == 0) ? 2 : 0;
								regTriggerMode.write();
								Dispatcher.BeginInvoke(new Action(delegate()
								{
									((Button)sender).Content = (regTriggerMode["TriggerMode"] == 0) ? "Disable video mode" : "Enable video mode";
									popupErrorText.Text = (regTriggerMode["TriggerMode"] == 0) ? "Video mode on" : "Video mode off";
									popupError.PlacementTarget = (Button)sender;
									popupError.IsOpen = true;
								}));
							}
							else
							{
								Register mode0Register = lorvedorTofApi_.readRegister("Mode0");
								mode0Register["VideoMode"] = 1 - mode0Register["VideoMode"];
								mode0Register.write();
								Dispatcher.BeginInvoke(new Action(delegate()
								{
									((Button)sender).Content = (mode0Register["VideoMode"] == 1) ? "Disable video mode" : "Enable video mode";
								}));
							}
						}
						catch (Exception exc)
						{
							Dispatcher.BeginInvoke(new Action(delegate()
							{
								popupErrorText.Text = exc.Message;
								popupError.PlacementTarget = (Button)sender;
								popupError.IsOpen = true;
							}));
						}
						finally
						{
							Monitor.Exit(sender);
						}
					}
				}));
			}
			finally
			{
				((Button)sender).IsEnabled = true;
			}
		}

		/// <summary>
		/// Clears the pointer position when the window loses focus, so no stale hover position
		/// remains in the views.
		/// </summary>
		private void Plugin_Deactivated(object sender, EventArgs e)
		{
			settings.MousePos = new Point(-1, -1);
		}

		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Saves the current frame with the device type, Pon and SequentialNr from the API
		/// settings, and remembers the chosen file name for the next save.
		/// </summary>
		private void itemSaveBltstream_Click(object sender, RoutedEventArgs e)
		{
			Frame frame = lorvedorTofApi_.getCurrentFrame();
			if (frame == null)
			{
				MessageBox.Show("No frame there to save", "No frame", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Lorvedor stream (*.bltstream)|*.bltstream";
			dlg.OverwritePrompt = false;
			dlg.FileName = settings.SaveBltstreamFilename;
			if (dlg.ShowDialog() == true)
			{
				settings.SaveBltstreamFilename = dlg.FileName;
				frame.saveToBltstream(settings.SaveBltstreamFilename, lorvedorTofApi_.settings.DeviceType, lorvedorTofApi_.settings.Pon, lorvedorTofApi_.settings.SequentialNr);
			}
		}

		/// <summary>
		/// A resize only needs the layout recomputed.
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			localSettingChangedHandler("Width", settings.width);
		}

		/// <summary>
		/// Defaults used by the constructor when no views are saved.
		/// </summary>
		private static readonly Dictionary<string, object> viewHolder1 = new Dictionary<string, object>()
		{
			["ChannelSelection"] = "#0: Distance"
		};

		private static readonly Dictionary<string, object> viewHolder2 = new Dictionary<string, object>()
		{
			["ChannelSelection"] = "#1: Amplitude"
		};

		/// <summary>
		/// Default used by the constructor when no register accesses are saved.
		/// </summary>
		private static readonly Dictionary<string, object> registerAccess = new Dictionary<string, object>()
		{
			["RegisterDenotation"] = ""
		};

		/// <summary>
		/// Explicit implementations that expose the base class settings to hosted modules.
		/// </summary>
		MasterSettings IModuleHost.masterSettings { get { return masterSettings; } }

		PluginSettings IModuleHost.pluginSettings { get { return pluginSettings; } }
	}
}
