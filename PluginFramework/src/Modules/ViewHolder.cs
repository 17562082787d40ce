/*
 * Shows one channel of the frames handed to setData and feeds the mouse to the visualizer's region
 * selection. setData may come from any thread: it keeps only the newest frame under a lock and
 * queues at most one render on the UI thread, so a burst of frames is drawn once, with the latest.
 * render refreshes the channel list, picks the channel by the index in the stored selection, draws
 * it as a bitmap and then calls drawOverlay, which paints the visualizer's region, the dragged
 * rectangle and a crosshair with the pixel's value. The mouse handlers turn positions into
 * normalised coordinates and hand them to the visualizer, which holds the region; this view only
 * reads it back to draw it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.PluginFramework.Interfaces;
using Lorvedor.Settings;
using LorvedorTofApiExt;
using LorvedorTofApiExt.Classes;
using LorvedorTofApiExt.Enums;
using LorvedorTofApiExt.StaticClasses;
using Frame = LorvedorTofApiExt.Classes.Frame;

namespace Lorvedor.PluginFramework.Modules
{
    public class ViewHolderSettings : ModuleSettings
    {
        /// <summary>
        /// The shown channel as "#index: name"; the index picks the channel of each frame.
        /// </summary>
        protected SettingStringString channelSelection_ = new SettingStringString("#0: Distance");
        [Persistent]
        public string ChannelSelection { get => channelSelection_.targetVal; set => channelSelection_.setTarget(value, nameof(ChannelSelection)); }
        [Validated]
        public string channelSelection { get => channelSelection_.sourceVal; set => channelSelection_.setSource(value, nameof(channelSelection)); }

        /// <summary>
        /// The separator lines around the view, set by the visualizer's layout.
        /// </summary>
        protected Thickness borders_ = new Thickness(0);
        /// <summary>
        /// Not saved with the settings; the visualizer's layout sets it each time.
        /// </summary>
        [NotPersistent]
        public Thickness Borders { get => borders_; set => setNotPersistent(ref borders_, value); }
    }

    /// <summary>
    /// A view of one channel of the frames: the picture, the region of interest, the rectangle
    /// being dragged and the mouse position with its value. Mouse down, move and up drive the
    /// visualizer's region selection.
    /// </summary>
    public class ViewHolder : Module
    {
        /// <summary>
        /// Holds the region, the drag rectangle and the mouse position that this view both sets and
        /// draws.
        /// </summary>
        private readonly IVisualizer visualizer_;
        private readonly ComboBox channels_ = new ComboBox() { MinWidth = 130, Margin = new Thickness(2) };
        private readonly TextBlock mouseValue_ = new TextBlock() { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        /// <summary>
        /// Stays 320 by 240 until a channel is shown, then takes the channel's resolution; the
        /// Viewbox scales it, so coordinates inside it are channel pixels.
        /// </summary>
        private readonly Grid picture_ = new Grid() { Width = 320, Height = 240, Background = Brushes.Black };
        private readonly Image image_ = new Image() { Stretch = Stretch.Fill };
        /// <summary>
        /// Not hit-testable, so clicks and moves over the drawn shapes still reach the picture
        /// grid, whose black background makes it receive them.
        /// </summary>
        private readonly Canvas overlay_ = new Canvas() { IsHitTestVisible = false };
        /// <summary>
        /// Guards frame_ and renderPending_, which the calling thread and the UI thread both touch.
        /// </summary>
        private readonly object frameLock_ = new object();
        private Frame frame_;
        private Channel channel_;
        /// <summary>
        /// True from the moment a render is queued until it takes the frame; while true, new frames
        /// only replace frame_.
        /// </summary>
        private bool renderPending_;
        /// <summary>
        /// Set on closing; a render still queued then returns without drawing.
        /// </summary>
        private bool closed_;
        /// <summary>
        /// True while fillChannels rebuilds the list, so the selection changes that raises do not
        /// overwrite the stored selection.
        /// </summary>
        private bool fillingChannels_;

        public ViewHolderSettings settings { get; }

        public ViewHolder(LorvedorTofApi lorvedorTofApi, IVisualizer visualizer, IModuleHost moduleHost, Dictionary<string, object> dic)
            : base(lorvedorTofApi, moduleHost)
        {
            visualizer_ = visualizer;
            settings = new ViewHolderSettings();
            settings.init(dic);

            var clone = new Button() { Content = "Clone", Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
            clone.Click += (sender, e) => moduleHost_.cloneModule(this);
            var close = new Button() { Content = "✕", Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
            close.Click += (sender, e) => moduleHost_.closeModule(this);
            var top = new DockPanel();
            DockPanel.SetDock(close, Dock.Right);
            DockPanel.SetDock(clone, Dock.Right);
            top.Children.Add(close);
            top.Children.Add(clone);
            top.Children.Add(channels_);
            top.Children.Add(mouseValue_);
            channels_.SelectionChanged += channels_SelectionChanged;

            picture_.Children.Add(image_);
            picture_.Children.Add(overlay_);
            picture_.MouseLeftButtonDown += picture_MouseLeftButtonDown;
            picture_.MouseMove += picture_MouseMove;
            picture_.MouseLeftButtonUp += picture_MouseLeftButtonUp;
            picture_.MouseLeave += picture_MouseLeave;

            var layout = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            layout.Children.Add(top);
            layout.Children.Add(new Viewbox() { Stretch = Stretch.Uniform, Child = picture_ });

            var border = new Border() { BorderBrush = Brushes.Gray, Child = layout };
            border.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding(nameof(ViewHolderSettings.Borders)) { Source = settings });
            Content = border;
        }

        /// <summary>
        /// Shows the frame (null shows nothing); may be called from any thread.
        /// </summary>
        public void setData(Frame frame)
        {
            // E.g. three frames before the UI thread runs: the first queues a render, the next two
            // only replace frame_, and the render draws the third.
            lock (frameLock_)
            {
                frame_ = frame;
                if (renderPending_)
                    return;
                renderPending_ = true;
            }
            Dispatcher.BeginInvoke((Action)render);
        }

        /// <summary>
        /// Redraws the region, the dragged rectangle and the mouse position; any thread.
        /// </summary>
        public void updateData()
        {
            // Unlike setData, each call queues its own redraw.
            Dispatcher.BeginInvoke((Action)drawOverlay);
        }

        public override void module_Closing()
        {
            closed_ = true;
        }

        /// <summary>
        /// The channel index of the stored selection "#index: name", or -1.
        /// </summary>
        private int selectedIndex
        {
            get
            {
                // "#3: Amplitude" gives 3; a text without a leading "#" and digits, or null, gives
                // -1.
                Match m = Regex.Match(settings.channelSelection ?? "", @"^#(\d+)");
                return m.Success ? int.Parse(m.Groups[1].Value) : -1;
            }
        }

        private void render()
        {
            Frame frame;
            lock (frameLock_)
            {
                frame = frame_;
                renderPending_ = false;
            }
            if (closed_)
                return;
            fillChannels(frame);
            int index = selectedIndex;
            // No frame or an index outside the frame's channels leaves no channel, which clears
            // the picture and makes drawOverlay draw nothing.
            channel_ = frame != null && index >= 0 && index < frame.channelsCount ? frame.channels[index] : null;
            if (channel_ == null)
                image_.Source = null;
            else
            {
                MinMaxRange range = channel_.initMinMaxRange();
                // Sizing the picture to the resolution makes overlay coordinates equal pixel
                // indices, so the rectangles and crosshair need no scaling.
                picture_.Width = channel_.xRes;
                picture_.Height = channel_.yRes;
                // Bgra32 has four bytes per pixel, so a row of a 320-pixel channel is 1280 bytes.
                image_.Source = BitmapSource.Create(channel_.xRes, channel_.yRes, 96, 96, PixelFormats.Bgra32, null, channel_.toBgra32(ColorPalette.BWR, range), channel_.xRes * 4);
            }
            drawOverlay();
        }

        /// <summary>
        /// Lists the frame's channels as "#index: name" and selects the stored one's index.
        /// </summary>
        private void fillChannels(Frame frame)
        {
            List<string> names = frame == null ? new List<string>() : frame.channels.Select((c, i) => "#" + i + ": " + c.id).ToList();
            // The list is rebuilt only when the names change, so frames with the same channels
            // leave the open list and its selection alone.
            if (names.SequenceEqual(channels_.Items.Cast<string>()))
                return;
            fillingChannels_ = true;
            channels_.Items.Clear();
            foreach (string name in names)
                channels_.Items.Add(name);
            // A stored index past the end of the list selects nothing; -1 stays -1.
            channels_.SelectedIndex = selectedIndex < names.Count ? selectedIndex : -1;
            fillingChannels_ = false;
        }

        private void channels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null right after the list is cleared.
            if (fillingChannels_ || channels_.SelectedItem == null)
                return;
            settings.channelSelection = (string)channels_.SelectedItem;
            // Re-renders the current frame, so the new channel shows without waiting for the next
            // frame.
            setData(frame_);
        }

        private void drawOverlay()
        {
            overlay_.Children.Clear();
            mouseValue_.Text = "";
            if (channel_ == null)
                return;
            int xRes = channel_.xRes, yRes = channel_.yRes;
            Roi roi = visualizer_.getRoi();
            // The region is drawn only when valid, in solid green; the drag rectangle goes over it
            // in yellow, dashed two units on, two off.
            if (roi != null && roi.isValid)
                overlay_.Children.Add(rectangle(roi, xRes, yRes, Brushes.LimeGreen, null));
            Roi drag = visualizer_.getDragRect();
            if (drag != null)
                overlay_.Children.Add(rectangle(drag, xRes, yRes, Brushes.Yellow, new DoubleCollection() { 2, 2 }));
            visualizer_.getMousePos(xRes, yRes, out int x, out int y);
            if (x >= 0 && y >= 0)
            {
                // The half-pixel offset puts each crosshair line through the middle of the pixel
                // column and row under the mouse.
                overlay_.Children.Add(new Line() { X1 = x + 0.5, X2 = x + 0.5, Y1 = 0, Y2 = yRes, Stroke = Brushes.Black, StrokeThickness = 0.5 });
                overlay_.Children.Add(new Line() { X1 = 0, X2 = xRes, Y1 = y + 0.5, Y2 = y + 0.5, Stroke = Brushes.Black, StrokeThickness = 0.5 });
                mouseValue_.Text = "(" + x + "," + y + ") " + Pix.toString(channel_.getValue(x, y), channel_.unit);
            }
        }

        private static Rectangle rectangle(Roi roi, int xRes, int yRes, Brush stroke, DoubleCollection dashes)
        {
            // The +1 takes max as inclusive, so the rectangle covers both end pixels, e.g. minX 10
            // and maxX 19 give a width of 10.
            roi.calcAbsolute(xRes, yRes, out int minX, out int minY, out int maxX, out int maxY);
            var rect = new Rectangle() { Width = maxX - minX + 1, Height = maxY - minY + 1, Stroke = stroke, StrokeThickness = 1, StrokeDashArray = dashes };
            Canvas.SetLeft(rect, minX);
            Canvas.SetTop(rect, minY);
            return rect;
        }

        private Point normalised(MouseEventArgs e)
        {
            Point p = e.GetPosition(picture_);
            // Divides by the picture's size, e.g. (160, 120) in a 320 by 240 picture gives (0.5,
            // 0.5).
            return new Point(p.X / picture_.Width, p.Y / picture_.Height);
        }

        /// <summary>
        /// A click outside ROI mode selects its pixel, which enters ROI mode; then a drag starts.
        /// </summary>
        private void picture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = normalised(e);
            // In ROI mode the current region is kept and only a new drag starts.
            if (moduleHost_.masterSettings.programMode != ProgramMode.Roi)
                visualizer_.setRoi(p.X, p.Y, p.X, p.Y);
            visualizer_.mouseDown = p;
            visualizer_.mousePos = p;
            // Capturing keeps move and up events coming while the drag leaves the picture, so the
            // drag always ends in picture_MouseLeftButtonUp.
            picture_.CaptureMouse();
        }

        private void picture_MouseMove(object sender, MouseEventArgs e)
        {
            visualizer_.mousePos = normalised(e);
            // Already on the UI thread, so it draws at once instead of queueing through
            // updateData.
            drawOverlay();
        }

        private void picture_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            picture_.ReleaseMouseCapture();
            visualizer_.roiDragEnd();
        }

        private void picture_MouseLeave(object sender, MouseEventArgs e)
        {
            // While a drag holds the capture, leaving the picture keeps the last position instead
            // of marking the mouse as outside.
            if (!picture_.IsMouseCaptured)
            {
                visualizer_.mousePos = new Point(-1, -1);
                drawOverlay();
            }
        }
    }
}
