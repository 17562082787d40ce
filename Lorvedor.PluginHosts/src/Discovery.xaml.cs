using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SysafenExtensions;
using LorvedorTofApiExt;
using LorvedorTofApiExt.Classes;
using LorvedorTofApiExt.Structs;
using Lorvedor.PluginFramework;
using static Lorvedor.Settings.ExtensionMethods;

namespace Lorvedor.PluginHosts
	{
	/// <summary>
	/// Interaktionslogik für Discovery.xaml
	/// </summary>
	public partial class Discovery : Plugin
	{
		/// <summary>
		/// Used by the worker, the timer callback and closing on different threads; always accessed
		/// under its own lock.
		/// </summary>
		private readonly List<IntPtr> discoveryHandles_ = new List<IntPtr>();
		private Timer timer_;

		private DiscoverySettings settings { get { return (DiscoverySettings)pluginSettings; } }

		public override bool bringToFrontInsteadOfNewInstance { get { return true; } }

		public
		Discovery(LorvedorTofApi lorvedorTofApi, IPluginHost pluginHost, Dictionary<String, Object> dicParent)
			: base(lorvedorTofApi, pluginHost)
			{
			InitializeComponent();

			pluginSettings = new DiscoverySettings(pluginHost.masterSettings, lorvedorTofApi.settings, GetType().Name);

			DataContext = settings;

			Dictionary<String, Object> dic = Settings.Settings.loadFromAppData(GetType());
			// Entries passed by the parent override those loaded from app data.
			dic.addOrReplace(dicParent);
			settings.init(dic);
			}

		protected override void plugin_Loaded(object sender, RoutedEventArgs e)
		{
			// start discovery right away
			bttnDiscover_Click(null, null);
		}

		protected override void plugin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Prevents the timer from running stopDiscovery after the window has closed.
			if (timer_ != null) timer_.Dispose();

			// stop a one sustained discovery on closing
			ThreadPool.QueueUserWorkItem((c) => {
				List<String> errors;
				lock (discoveryHandles_)
					{
					errors = LorvedorTofApi.stopDiscovery(discoveryHandles_);
					}
				if (errors.Count > 0) Debug.WriteLine($"Errors stopping discovery:{Utils.nl}{String.Join(Utils.nl, errors)}");
				});

			Mouse.OverrideCursor = null;
		}

		private void bttnDiscover_Click(object sender, RoutedEventArgs e) {
			// check inputs
			List<String> errors;
			if (hasError(out errors))
				{
				MessageBox.Show(String.Join(Utils.nl, errors), "Input error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
				}

			// prepare
			// abort ongoing discoveries (probably sustained from before)
			stopDiscovery(null);

			settings.InProgress = true;
			Mouse.OverrideCursor = Cursors.Wait;

			// Clearing must follow stopDiscovery, which adds a "No device found" label whenever
			// the panel is empty.
			stackDic.Children.Clear();

			// get discovery parameters from UI
			ushort callbackPort = settings.callbackPort;
			double timeout = settings.timeout;

			// discover devices
			// do not block the UI thread by waiting
			ThreadPool.QueueUserWorkItem((c) => {
				// get version
				List<Int32> supportedInterfaceTypes;
				// If the version query fails the list stays empty, so no discovery starts, yet the
				// timer still fires and shows "No device found".
				if (lorvedorTofApi_.getVersion(out _, out _, out supportedInterfaceTypes) != LorvedorTofApiExt.C.Status.success) supportedInterfaceTypes = new List<Int32>();

				// create discovery configurations
				List<DiscoveryConfig> dcs = new List<DiscoveryConfig>();
				if (supportedInterfaceTypes.Contains((Int32)LorvedorTofApiExt.C.InterfaceType.usb))
					{
					dcs.Add(new DiscoveryConfig() { deviceType = LorvedorTofApiExt.C.InterfaceType.usb });
					}
				if (supportedInterfaceTypes.Contains((Int32)LorvedorTofApiExt.C.InterfaceType.ethernet))
					{
					// discover for each Ethernet interface
					foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
						{
						foreach (UnicastIPAddressInformation uipi in ni.GetIPProperties().UnicastAddresses)
							{
							// One broadcast per IPv4 address, so a device reachable over several
							// adapters can answer more than once; deviceFound drops the repeats.
							if (uipi.Address.AddressFamily == AddressFamily.InterNetwork && !Equals(uipi.Address, IPAddress.Loopback))
								{
								dcs.Add(new DiscoveryConfig()
									{
									deviceType = LorvedorTofApiExt.C.InterfaceType.ethernet,
									broadcastIpAddr = uipi.Address.GetBroadcastAddress(uipi.IPv4Mask),
									callbackPort = callbackPort
									});
								}
							}
						}

					// add default and let LorvedorTof choose which Ethernet interface to use
					dcs.Add(new DiscoveryConfig()
						{
						deviceType = LorvedorTofApiExt.C.InterfaceType.ethernet,
						callbackPort = callbackPort
						});
					}

				if (dcs.Count > 0)
					{
					lock (discoveryHandles_)
						{
						discoveryHandles_.AddRange(LorvedorTofApi.startDiscovery(lorvedorTofApi_, dcs, deviceFound, ref errors));
						}
					if (errors.Count > 0) MessageBox.Show("Discovery resulted in error(s):" + Utils.nl + String.Join(Utils.nl, errors), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				});

			// halt the discovery after the given timeout
			timer_ = new Timer(stopDiscovery, null, (Int32)(timeout * 1000), Timeout.Infinite);
			}

		private void stopDiscovery(Object c) {
			// dispose any pending timer that would stop the discovery
			if (timer_ != null) timer_.Dispose();

			// stop a one sustained discovery
			List<String> errors;
			lock (discoveryHandles_)
				{
				errors = LorvedorTofApi.stopDiscovery(discoveryHandles_);
				}
			if (errors.Count > 0) MessageBox.Show("Discovery could not be stopped:" + Utils.nl + String.Join(", ", errors), "Error", MessageBoxButton.OK, MessageBoxImage.Error);

			settings.InProgress = false;
			// This may run on the timer thread, so UI work is marshalled. The lock, shared with
			// deviceFound so the empty check cannot interleave with a device being added, is
			// taken on the UI thread, so no thread holds it while waiting for the UI.
			Dispatcher.Invoke(() => {
				lock (stackDic) {
					Mouse.OverrideCursor = null;

					// add "No device found" label if no device was found
					if (stackDic.Children.Count == 0)
						{
						Label l = new Label();
						l.Content = "No device found." + Utils.nl + "(USB and Ethernet were scanned)";
						stackDic.Children.Add(l);
						}
					}
				});
			}

		private void deviceFound(IntPtr handle, DeviceInfo deviceInfo)
			{
			// As in stopDiscovery, the lock is taken on the UI thread inside the marshalled call.
			Dispatcher.Invoke(() => {
				lock (stackDic) {
					// check for duplicates
					foreach (Object o in stackDic.Children)
						{
						DeviceInfo d = (DeviceInfo)((Grid)o).Tag;
						// A device is the same when type, pon and sequential number all match,
						// whichever adapter reported it.
						if (d.deviceType == deviceInfo.deviceType && d.pon == deviceInfo.pon && d.sequentialNr == deviceInfo.sequentialNr)
							{
							// Leaves only the dispatched lambda; the lock is released as usual.
							return;
							}
						}

					// define 'Connect' button
					Button btn = new Button();
					btn.Height = 30;
					btn.VerticalAlignment = VerticalAlignment.Top;
					btn.Margin = new Thickness(0, 10, 0, 0);
					btn.Content = "Connect";
					// bttnConnect_Click reads the device to connect to from this Tag.
					btn.Tag = deviceInfo;
					btn.Click += bttnConnect_Click;

					// display device info
					PluginFramework.UserControls.DeviceInfoControl deviceInfoCtrl = new PluginFramework.UserControls.DeviceInfoControl(false);
					deviceInfoCtrl.show(deviceInfo, null);

					// add button and device info control as a StackPanel
					StackPanel sp = new StackPanel();
					sp.Orientation = Orientation.Vertical;
					sp.Margin = new Thickness(10, 10, 10, 10);
					sp.Children.Add(btn);
					sp.Children.Add(deviceInfoCtrl);

					// add StackPanel to Grid, thus entries stretch nice
					ColumnDefinition cd1 = new ColumnDefinition();
					cd1.SharedSizeGroup = "columndefinitionSharedSizeGroup";
					Grid g = new Grid();
					g.ColumnDefinitions.Add(cd1);
					g.Children.Add(sp);
					// The duplicate check reads the DeviceInfo back from this Tag.
					g.Tag = deviceInfo;
					stackDic.Children.Add(g);
					}
				});
			}

		private void bttnConnect_Click(object sender, RoutedEventArgs e)
			{
			DeviceInfo deviceInfo = (DeviceInfo)((Button)sender).Tag;

			// async connect to device as defined by deviceInfo
			ThreadPool.QueueUserWorkItem((c) => {
				// disconnect
				try
					{
					// Disconnects first so the connection settings written below take effect.
					lorvedorTofApi_.disconnect();
					}
				catch (Exception ex)
					{
					MessageBox.Show("Cannot disconnect:" + Utils.nl + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
					}

				// fill config
				if (LorvedorTofApi.isEthDevice((UInt16)deviceInfo.deviceType))
					{
					// check that the host address that has been configured for streaming exists
					// (we cannot 100% know, but try to help the user to avoid common pitfalls)
					Boolean known = false;
					// A multicast destination never matches a local interface address, so it is
					// accepted without searching.
					if (deviceInfo.udpDataIpAddr.IsIPv4Multicast())
						{
						known = true;
						}
					else
						{
						foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
							{
							foreach (UnicastIPAddressInformation uipi in ni.GetIPProperties().UnicastAddresses)
								{
								if (uipi.Address.Equals(deviceInfo.udpDataIpAddr))
									{
									known = true;
									break;
									}
								}
							}
						}
					if (!known)
						{
						if (MessageBox.Show("The camera is streaming to " + deviceInfo.udpDataIpAddr + ", but no interface on this PC has this address." + Utils.nlnl
							+ "Do you still want to connect with these UDP streaming settings?" + Utils.nlnl
							+ "(Click 'No' in order to connect with control interface only)", "Please revise connection settings", MessageBoxButton.YesNo, MessageBoxImage.Question)
							== MessageBoxResult.Yes)
							{
							known = true;
							}
						}

					// configure for Ethernet
					lorvedorTofApi_.settings.configInterfaceType = LorvedorTofApiExt.C.InterfaceType.ethernet;
					// When declined, a null address and port 0 connect with the control interface
					// only.
					lorvedorTofApi_.settings.configUdpDataIpAddr = known ? deviceInfo.udpDataIpAddr : null;
					lorvedorTofApi_.settings.configUdpDataPort = known ? deviceInfo.udpDataPort : (UInt16)0;
					lorvedorTofApi_.settings.configUdpControlOutPort = deviceInfo.udpControlPort;
					lorvedorTofApi_.settings.configDeviceIpAddr = deviceInfo.ipAddr;
					lorvedorTofApi_.settings.configTcpControlPort = deviceInfo.tcpControlPort;
					}
				else if (LorvedorTofApi.isP100Device((UInt16)deviceInfo.deviceType))
					{
					// configure for USB
					lorvedorTofApi_.settings.configInterfaceType = LorvedorTofApiExt.C.InterfaceType.usb;
					// The sequential number is padded to six digits, e.g. pon "X" with 42 gives
					// "X-000042".
					lorvedorTofApi_.settings.configSerialNr = deviceInfo.pon + "-" + deviceInfo.sequentialNr.ToString("D6");
					}
				else
					{
					// Prints four lowercase hex digits, e.g. 161 gives 0x00a1.
					MessageBox.Show("Cannot automatically connect to a device type 0x" + deviceInfo.deviceType.ToString("x4"));
					return;
					}

				// connect using default settings from config, which were just overridden
				try
					{
					lorvedorTofApi_.connect();
					}
				catch (Exception ex)
					{
					MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
					}
				});
			}
		}
	}
