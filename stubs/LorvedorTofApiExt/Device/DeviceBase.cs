// Stands in for the camera library LorvedorTofApiExt and its device: register memory of a
// simulated device and the thread that makes its frames.
using System;
using System.Collections.Generic;
using System.Threading;
using LorvedorTofApiExt.C;
using LorvedorTofApiExt.Classes;
using LorvedorTofApiExt.Interfaces;

namespace LorvedorTofApiExt.Device
{
    internal abstract class DeviceBase : IDevice
    {
        protected readonly object lock_ = new object();
        private readonly Dictionary<int, ulong> memory_ = new Dictionary<int, ulong>();
        private readonly AutoResetEvent wake_ = new AutoResetEvent(false);
        private Thread thread_;
        private volatile bool stopping_;

        /// <summary>
        /// A finished frame, raised on the device thread.
        /// </summary>
        public event Action<Frame> frameProduced;

        /// <summary>
        /// A report of the device: status, text and verbosity level (1 errors ... 6 details).
        /// </summary>
        public event Action<Status, string, int> info;

        protected DeviceBase()
        {
            foreach (RegisterDef def in RegisterMap.all)
                memory_[def.address] = def.defaultValue;
        }

        public ulong readRaw(int address)
        {
            lock (lock_)
            {
                onRead(address);
                return memory_.TryGetValue(address, out ulong value) ? value : 0;
            }
        }

        /// <summary>
        /// Writes a raw word; read-only registers and values the device refuses throw, and then
        /// nothing changes.
        /// </summary>
        public void writeRaw(int address, ulong value)
        {
            RegisterDef def = RegisterMap.at(address);
            if (def.readOnly)
                throw new InvalidOperationException("Register " + def.name + " is read-only");
            lock (lock_)
            {
                memory_[address] = onWrite(def, value & def.widthMask);
            }
            report(Status.Info, "Wrote " + def.name + " = 0x" + value.ToString("X"), 5);
            wake_.Set();
        }

        public void start()
        {
            thread_ = new Thread(run) { IsBackground = true, Name = GetType().Name };
            thread_.Start();
        }

        public void stop()
        {
            stopping_ = true;
            wake_.Set();
            if (thread_ != null && thread_ != Thread.CurrentThread)
                thread_.Join();
        }

        /// <summary>
        /// Asks for one frame now (software trigger).
        /// </summary>
        public abstract void trigger();

        /// <summary>
        /// Makes the next frame when it is due and returns the time to wait for the one after.
        /// </summary>
        protected abstract TimeSpan step();

        /// <summary>
        /// The word to store for a write; throws to refuse it.
        /// </summary>
        protected virtual ulong onWrite(RegisterDef def, ulong value) => value;

        protected virtual void onRead(int address) { }

        protected void wake() => wake_.Set();

        protected void produce(Frame frame) => frameProduced?.Invoke(frame);

        protected void report(Status status, string message, int level) => info?.Invoke(status, message, level);

        /// <summary>
        /// Register access for the device itself, without the read-only check; call under lock_.
        /// </summary>
        protected ulong get(string name) => memory_[RegisterMap.find(name).address];

        protected void set(string name, ulong value) => memory_[RegisterMap.find(name).address] = value;

        protected double field(string name, string fieldName)
        {
            RegisterDef def = RegisterMap.find(name);
            return def.fields.Find(f => f.name == fieldName).get(memory_[def.address]);
        }

        private void run()
        {
            while (!stopping_)
            {
                TimeSpan wait;
                try
                {
                    wait = step();
                }
                catch (Exception ex)
                {
                    report(Status.IoError, ex.Message, 1);
                    wait = TimeSpan.FromSeconds(1);
                }
                wake_.WaitOne(wait < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : wait);
            }
        }
    }
}
