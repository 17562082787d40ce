// Stands in for the camera library LorvedorTofApiExt and its device: the API object. It connects
// to a simulated device or a .bltstream file, gives register access, hands on frames, records
// them and discovers the simulated devices, without any network traffic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using LorvedorTofApiExt.C;
using LorvedorTofApiExt.Classes;
using LorvedorTofApiExt.Device;
using LorvedorTofApiExt.Structs;
using Lorvedor.Settings;

namespace LorvedorTofApiExt
{
    public class LorvedorTofApi
    {
        public delegate void FrameArrivedEvent(Frame frame);
        public delegate void InfoEvent(Status status, string message);
        public delegate void DeviceFoundCallback(IntPtr handle, DeviceInfo deviceInfo);

        private const int queueCapacity = 3;
        private readonly object lock_ = new object();
        private readonly Queue<Frame> queue_ = new Queue<Frame>();
        private readonly AutoResetEvent queued_ = new AutoResetEvent(false);
        private readonly Queue<DateTime> produced_ = new Queue<DateTime>();
        private readonly Queue<DateTime> received_ = new Queue<DateTime>();
        private DeviceBase device_;
        private Thread deliveryThread_;
        private bool deliver_;
        private bool running_;
        private Frame currentFrame_;
        private StreamFileWriter grabbing_;

        public event FrameArrivedEvent frameArrived;
        public event InfoEvent infoEvent;

        public LorvedorTofApiSettings settings { get; }

        protected LorvedorTofApi(Dictionary<string, object> settingsDic)
        {
            settings = new LorvedorTofApiSettings();
            settings.init(settingsDic);
        }

        public bool isConnected { get { lock (lock_) { return device_ != null; } } }

        /// <summary>
        /// Connected, and the device makes (or plays back) frames.
        /// </summary>
        public bool isRunning { get { lock (lock_) { return device_ != null && running_; } } }

        public string producedFrameRateString => rate(produced_);
        public string receivedFrameRateString => rate(received_);

        public void hookSettingChanged(SettingChangedDelegate handler) => settings.hookSettingChanged(handler);
        public void unhookSettingChanged(SettingChangedDelegate handler) => settings.unhookSettingChanged(handler);

        #region Connection

        /// <summary>
        /// Connects with the config* settings: a simulated device over Ethernet, USB or UART, or a
        /// .bltstream file to play back. Throws with a message for the user when that fails.
        /// </summary>
        public void connect()
        {
            lock (lock_)
            {
                if (device_ != null)
                    throw new InvalidOperationException("Already connected, disconnect first");
                InterfaceType type = settings.configInterfaceType;
                DeviceBase device;
                deliver_ = true;
                switch (type)
                {
                    case InterfaceType.ethernet:
                        DeviceInfo eth = SimulatedDevices.all.FirstOrDefault(d => d.interfaceType == InterfaceType.ethernet && Equals(d.ipAddr, settings.configDeviceIpAddr)
                                                                                  && (settings.configTcpControlPort == 0 || d.tcpControlPort == settings.configTcpControlPort));
                        if (eth == null)
                            throw new IOException("No device answers at " + settings.configDeviceIpAddr + ":" + settings.configTcpControlPort);
                        device = new SimulatedCamera(eth, settings.configFrameMode);
                        // Without a data address only the control interface is connected: no frames arrive.
                        deliver_ = settings.configUdpDataIpAddr != null;
                        break;
                    case InterfaceType.usb:
                        DeviceInfo usb = SimulatedDevices.all.FirstOrDefault(d => d.interfaceType == InterfaceType.usb
                                                                                  && (string.IsNullOrWhiteSpace(settings.configSerialNr) || settings.configSerialNr.Trim() == d.pon + "-" + d.sequentialNr.ToString("D6")));
                        if (usb == null)
                            throw new IOException("No USB device with serial number " + settings.configSerialNr);
                        device = new SimulatedCamera(usb, settings.configFrameMode);
                        break;
                    case InterfaceType.uart:
                        if (string.IsNullOrWhiteSpace(settings.configSerialPort))
                            throw new ArgumentException("Please choose a serial port");
                        device = new SimulatedCamera(SimulatedDevices.all.First(d => d.interfaceType == InterfaceType.usb), settings.configFrameMode);
                        break;
                    case InterfaceType.Bltstream:
                        string file = settings.configBltstreamFilename;
                        if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
                            throw new FileNotFoundException("Stream file not found: " + file, file);
                        device = new StreamPlayer(file, settings);
                        break;
                    default:
                        throw new ArgumentException("Unknown interface type: " + type);
                }

                device.writeRaw(RegisterMap.find("InfoEventVerbosity").address, settings.configVerbosity);
                if (type == InterfaceType.ethernet && deliver_)
                {
                    device.writeRaw(RegisterMap.find("EthUdpStreamIpAddr").address, BitConverter.ToUInt32(settings.configUdpDataIpAddr.GetAddressBytes().Reverse().ToArray(), 0));
                    device.writeRaw(RegisterMap.find("EthUdpStreamPort").address, settings.configUdpDataPort);
                }
                device.frameProduced += onFrameProduced;
                device.info += onDeviceInfo;
                device_ = device;
                queue_.Clear();
                currentFrame_ = null;
                deliveryThread_ = new Thread(deliveryRunFunction) { IsBackground = true, Name = "LorvedorTofApiDelivery" };
                deliveryThread_.Start();
                device.start();
                running_ = true;
            }
            settings.DeviceType = (int)readRegister("DeviceType").rawValue;
            settings.Pon = readRegister("PonFamily").rawValue.ToString("D3") + "-" + readRegister("PonNumber").rawValue.ToString("D4") + "-" + readRegister("PonRevision").rawValue;
            settings.SequentialNr = (int)readRegister("SequentialNr").rawValue;
            report(Status.OK, "Connected over " + getName(settings.configInterfaceType) + " to device 0x" + settings.DeviceType.ToString("x4") + " " + settings.Pon + "-" + settings.SequentialNr.ToString("D6"), 3);
        }

        /// <summary>
        /// Stops grabbing and the device; harmless when not connected.
        /// </summary>
        public void disconnect()
        {
            DeviceBase device;
            Thread delivery;
            lock (lock_)
            {
                device = device_;
                if (device == null)
                    return;
                device_ = null;
                running_ = false;
                delivery = deliveryThread_;
                grabbing_?.Dispose();
                grabbing_ = null;
            }
            queued_.Set();
            if (device is StreamPlayer player)
                player.close();
            else
                device.stop();
            delivery.Join();
            device.frameProduced -= onFrameProduced;
            device.info -= onDeviceInfo;
            settings.DeviceType = -1;
            settings.LorvedorStreamAutoPlaybackSpeed = 0;
            report(Status.OK, "Disconnected", 3);
        }

        public Status getVersion(out string version, out string buildTime, out List<int> supportedInterfaces)
        {
            Assembly assembly = typeof(LorvedorTofApi).Assembly;
            version = assembly.GetName().Version.ToString();
            buildTime = File.GetLastWriteTime(assembly.Location).ToString("yyyy-MM-dd HH:mm:ss");
            supportedInterfaces = new List<int>() { (int)InterfaceType.ethernet, (int)InterfaceType.usb, (int)InterfaceType.Bltstream, (int)InterfaceType.uart };
            return Status.OK;
        }

        #endregion

        #region Registers

        public Register readRegister(string name)
        {
            DeviceBase device = connectedDevice();
            RegisterDef def = RegisterMap.find(name);
            return new Register(def, device, device.readRaw(def.address));
        }

        /// <summary>
        /// One register per address, address .. address + count - 1.
        /// </summary>
        public Register[] readRegisters(int address, int count)
        {
            DeviceBase device = connectedDevice();
            return Enumerable.Range(address, count).Select(a => new Register(RegisterMap.at(a), device, device.readRaw(a))).ToArray();
        }

        /// <summary>
        /// A register object with raw value 0, for filling and writing; the device is not read.
        /// </summary>
        public Register newRegister(string name) => new Register(RegisterMap.find(name), connectedDevice(), 0);
        public Register newRegister(int address) => new Register(RegisterMap.at(address), connectedDevice(), 0);

        /// <summary>
        /// Writes field values (scaled, one per field in order) by read-modify-write.
        /// </summary>
        public void writeRegister(string name, params double[] fieldValues)
        {
            Register register = readRegister(name);
            List<string> fields = register.fieldNames;
            if (fieldValues.Length != fields.Count)
                throw new ArgumentException("Register " + register.name + " has " + fields.Count + " fields, " + fieldValues.Length + " values given");
            for (int i = 0; i < fields.Count; i++)
                register[fields[i]] = fieldValues[i];
            register.write();
        }

        public void writeRegisters(Register[] registers)
        {
            foreach (Register register in registers)
                register.write();
        }

        #endregion

        #region Camera parameters

        public uint getIntegrationTime() => (uint)readRegister("IntegrationTime").firstAndOnlyField;
        public void setIntegrationTime(uint microseconds) => writeRegister("IntegrationTime", microseconds);
        public float getFrameRate() => (float)readRegister("FrameRate").firstAndOnlyField;
        public void setFrameRate(float frameRate) => writeRegister("FrameRate", frameRate);
        public float getGlobalOffset() => (float)readRegister("GlobalOffset").firstAndOnlyField;
        public void setGlobalOffset(float meters) => writeRegister("GlobalOffset", meters);
        public uint getModulationFrequency() => (uint)readRegister("ModulationFrequency").firstAndOnlyField;
        public void setModulationFrequency(uint hertz) => writeRegister("ModulationFrequency", hertz);

        public Status getFrameMode(out FrameMode frameMode)
        {
            frameMode = settings.configFrameMode;
            DeviceBase device;
            lock (lock_)
            {
                device = device_;
            }
            if (device == null)
                return Status.NotConnected;
            if (device is SimulatedCamera camera)
                frameMode = camera.frameMode;
            return Status.OK;
        }

        public Status setFrameMode(FrameMode frameMode)
        {
            settings.configFrameMode = frameMode;
            DeviceBase device;
            lock (lock_)
            {
                device = device_;
            }
            if (device == null)
                return Status.OK;
            if (!(device is SimulatedCamera camera))
                return Status.IllegalOperation;
            camera.frameMode = frameMode;
            return Status.OK;
        }

        #endregion

        #region Frames

        /// <summary>
        /// Asks the device for one frame and waits for it; the frame goes out through frameArrived.
        /// </summary>
        public Status getFrame(int timeoutMs)
        {
            DeviceBase device;
            lock (lock_)
            {
                device = device_;
            }
            if (device == null)
                return Status.NotConnected;
            try
            {
                getNextFrame(TimeSpan.FromMilliseconds(timeoutMs), null, null, device.trigger);
                return Status.OK;
            }
            catch (TimeoutException)
            {
                return Status.Timeout;
            }
        }

        public Frame getCurrentFrame()
        {
            lock (lock_)
            {
                return currentFrame_;
            }
        }

        /// <summary>
        /// Waits for the next frame that accept lets through (any when null); throws on timeout or
        /// when cancel is set.
        /// </summary>
        public Frame getNextFrame(TimeSpan timeout, Predicate<Frame> accept, WaitHandle cancel)
        {
            return getNextFrame(timeout, accept, cancel, null);
        }

        private Frame getNextFrame(TimeSpan timeout, Predicate<Frame> accept, WaitHandle cancel, Action afterSubscribe)
        {
            connectedDevice();
            Frame next = null;
            var arrived = new ManualResetEvent(false);
            FrameArrivedEvent handler = frame =>
            {
                if (next == null && (accept == null || accept(frame)))
                {
                    next = frame;
                    arrived.Set();
                }
            };
            frameArrived += handler;
            try
            {
                afterSubscribe?.Invoke();
                int signalled = WaitHandle.WaitAny(cancel == null ? new WaitHandle[] { arrived } : new WaitHandle[] { arrived, cancel }, timeout);
                if (signalled == WaitHandle.WaitTimeout)
                    throw new TimeoutException("No frame within " + timeout.TotalMilliseconds + " ms");
                if (signalled == 1)
                    throw new OperationCanceledException();
                return next;
            }
            finally
            {
                frameArrived -= handler;
            }
        }

        #endregion

        #region Grabbing

        public Status startGrabbing(GrabbingConfig config)
        {
            lock (lock_)
            {
                if (device_ == null)
                    return Status.NotConnected;
                if (grabbing_ != null)
                    return Status.IllegalOperation;
                try
                {
                    float frameRate = device_ is SimulatedCamera ? (float)readRegister("FrameRate").firstAndOnlyField : 0;
                    grabbing_ = new StreamFileWriter(config.filename, settings.DeviceType, settings.Pon, settings.SequentialNr, frameRate);
                }
                catch (Exception ex)
                {
                    report(Status.IoError, ex.Message, 1);
                    return Status.IoError;
                }
            }
            report(Status.OK, "Grabbing to " + config.filename, 3);
            return Status.OK;
        }

        /// <summary>
        /// Closes the recording; harmless when nothing is recorded.
        /// </summary>
        public Status stopGrabbing()
        {
            lock (lock_)
            {
                grabbing_?.Dispose();
                grabbing_ = null;
            }
            return Status.OK;
        }

        #endregion

        #region Device info

        /// <summary>
        /// What the connected device tells about itself, from its registers; null when not connected.
        /// </summary>
        public DeviceInfo getDeviceInfo()
        {
            if (!isConnected)
                return null;
            try
            {
                Register firmware = readRegister("FirmwareVersion");
                return new DeviceInfo()
                {
                    interfaceType = settings.configInterfaceType,
                    deviceType = (int)readRegister("DeviceType").rawValue,
                    pon = settings.Pon,
                    sequentialNr = (int)readRegister("SequentialNr").rawValue,
                    firmwareVersion = firmware["Major"] + "." + firmware["Minor"] + "." + firmware["NonFunc"],
                    ipAddr = toIpAddress(readRegister("EthIpAddr").rawValue),
                    udpDataIpAddr = toIpAddress(readRegister("EthUdpStreamIpAddr").rawValue),
                    udpDataPort = (ushort)readRegister("EthUdpStreamPort").rawValue,
                    udpControlPort = (ushort)readRegister("EthUdpControlPort").rawValue,
                    tcpControlPort = (ushort)readRegister("EthTcpControlPort").rawValue,
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The lens calibration stored in the device's lens registers (one lens).
        /// </summary>
        public Status getLensParameters(out List<IntrinsicData> intrinsicDatas, out List<ExtrinsicData> extrinsicDatas)
        {
            intrinsicDatas = new List<IntrinsicData>();
            extrinsicDatas = new List<ExtrinsicData>();
            if (!isConnected)
                return Status.NotConnected;
            Func<string, double> lens = name => readRegister(name).firstAndOnlyField;
            intrinsicDatas.Add(new IntrinsicData()
            {
                fx = lens("LensFx"), fy = lens("LensFy"), cx = lens("LensCx"), cy = lens("LensCy"),
                k1 = lens("LensK1"), k2 = lens("LensK2"), k3 = lens("LensK3"), p1 = lens("LensP1"), p2 = lens("LensP2"),
            });
            extrinsicDatas.Add(new ExtrinsicData()
            {
                tx = lens("LensTx"), ty = lens("LensTy"), tz = lens("LensTz"), rx = lens("LensRx"), ry = lens("LensRy"), rz = lens("LensRz"),
            });
            return Status.OK;
        }

        #endregion

        #region Discovery

        private static readonly Dictionary<IntPtr, Timer> discoveries_ = new Dictionary<IntPtr, Timer>();
        private static long nextDiscoveryHandle_ = 1;

        /// <summary>
        /// Starts one discovery per configuration. The simulated devices answer after a moment, on
        /// a timer thread; a configuration that cannot discover adds to errors.
        /// </summary>
        public static IEnumerable<IntPtr> startDiscovery(LorvedorTofApi api, List<DiscoveryConfig> configs, DeviceFoundCallback deviceFound, ref List<string> errors)
        {
            if (errors == null)
                errors = new List<string>();
            var handles = new List<IntPtr>();
            foreach (DiscoveryConfig config in configs)
            {
                if (config.deviceType != InterfaceType.ethernet && config.deviceType != InterfaceType.usb)
                {
                    errors.Add("Cannot discover over " + getName(config.deviceType));
                    continue;
                }
                IntPtr handle = new IntPtr(Interlocked.Increment(ref nextDiscoveryHandle_));
                List<DeviceInfo> answering = SimulatedDevices.all.Where(d => d.interfaceType == config.deviceType).ToList();
                lock (discoveries_)
                {
                    discoveries_[handle] = new Timer(_ =>
                    {
                        foreach (DeviceInfo device in answering)
                        {
                            lock (discoveries_)
                            {
                                if (!discoveries_.ContainsKey(handle))
                                    return;
                            }
                            deviceFound(handle, device);
                        }
                    }, null, 300, Timeout.Infinite);
                }
                handles.Add(handle);
            }
            api?.report(Status.Info, "Discovery started (" + handles.Count + ")", 4);
            return handles;
        }

        /// <summary>
        /// Stops the discoveries and removes their handles from the list; stopping twice is harmless.
        /// </summary>
        public static List<string> stopDiscovery(List<IntPtr> handles)
        {
            lock (discoveries_)
            {
                foreach (IntPtr handle in handles)
                {
                    if (discoveries_.TryGetValue(handle, out Timer timer))
                    {
                        timer.Dispose();
                        discoveries_.Remove(handle);
                    }
                }
            }
            handles.Clear();
            return new List<string>();
        }

        /// <summary>
        /// Devices in the 0x3xxx range are Ethernet evaluation kits.
        /// </summary>
        public static bool isEthDevice(ushort deviceType) => (deviceType & 0xF000) == 0x3000;

        /// <summary>
        /// Devices in the 0x5Axx range are P100 USB cameras.
        /// </summary>
        public static bool isP100Device(ushort deviceType) => (deviceType & 0xFF00) == (SimulatedDevices.p100DeviceType & 0xFF00);

        public static string getName(InterfaceType type)
        {
            switch (type)
            {
                case InterfaceType.ethernet: return "Ethernet";
                case InterfaceType.usb: return "USB";
                case InterfaceType.Bltstream: return "Bltstream";
                case InterfaceType.uart: return "UART";
                default: return type.ToString();
            }
        }

        #endregion

        private DeviceBase connectedDevice()
        {
            lock (lock_)
            {
                if (device_ == null)
                    throw new InvalidOperationException("Not connected");
                return device_;
            }
        }

        private static IPAddress toIpAddress(ulong raw)
        {
            return raw == 0 ? null : new IPAddress(BitConverter.GetBytes((uint)raw).Reverse().ToArray());
        }

        private static string rate(Queue<DateTime> times)
        {
            lock (times)
            {
                while (times.Count > 0 && times.Peek() < DateTime.Now.AddSeconds(-2))
                    times.Dequeue();
                return (times.Count / 2.0).ToString("F1") + " Hz";
            }
        }

        private static void count(Queue<DateTime> times)
        {
            lock (times)
            {
                times.Enqueue(DateTime.Now);
            }
        }

        private void onDeviceInfo(Status status, string message, int level) => report(status, message, level);

        /// <summary>
        /// Reports through infoEvent when the level lies within the verbosity (the device's
        /// InfoEventVerbosity register while connected, else ConfigVerbosity).
        /// </summary>
        private void report(Status status, string message, int level)
        {
            DeviceBase device;
            lock (lock_)
            {
                device = device_;
            }
            ulong verbosity = device != null ? device.readRaw(RegisterMap.find("InfoEventVerbosity").address) : settings.configVerbosity;
            if ((ulong)level <= verbosity)
                infoEvent?.Invoke(status, message);
        }

        private void onFrameProduced(Frame frame)
        {
            count(produced_);
            lock (lock_)
            {
                if (!deliver_)
                    return;
                if (queue_.Count >= queueCapacity)
                {
                    if (settings.configQueueMode == QueueMode.DropNewest)
                        return;
                    queue_.Dequeue();
                }
                queue_.Enqueue(frame);
            }
            queued_.Set();
        }

        private void deliveryRunFunction()
        {
            while (true)
            {
                Frame frame = null;
                StreamFileWriter grabbing;
                lock (lock_)
                {
                    if (device_ == null)
                        return;
                    if (queue_.Count > 0)
                    {
                        frame = queue_.Dequeue();
                        currentFrame_ = frame;
                    }
                    grabbing = grabbing_;
                }
                if (frame == null)
                {
                    queued_.WaitOne(500);
                    continue;
                }
                count(received_);
                try
                {
                    grabbing?.write(frame);
                }
                catch (Exception ex)
                {
                    report(Status.IoError, "Grabbing: " + ex.Message, 1);
                }
                frameArrived?.Invoke(frame);
            }
        }
    }
}
