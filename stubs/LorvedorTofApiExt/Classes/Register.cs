// Stands in for the camera library LorvedorTofApiExt and its device: one device register, its raw
// word and its named, scaled fields.
using System;
using System.Collections.Generic;
using System.Linq;
using LorvedorTofApiExt.Device;
using LorvedorTofApiExt.Interfaces;

namespace LorvedorTofApiExt.Classes
{
    public class Register
    {
        private readonly RegisterDef def_;
        private readonly IDevice device_;
        private ulong rawValue_;

        internal Register(RegisterDef def, IDevice device, ulong rawValue)
        {
            def_ = def;
            device_ = device;
            rawValue_ = rawValue & def.widthMask;
        }

        /// <summary>
        /// An independent copy: same register and device, same raw value.
        /// </summary>
        public Register(Register other) : this(other.def_, other.device_, other.rawValue_)
        {
        }

        public string name => def_.name;
        public int address => def_.address;
        public List<string> fieldNames => def_.fields.Select(x => x.name).ToList();

        public ulong rawValue
        {
            get { return rawValue_; }
            set { rawValue_ = value & def_.widthMask; }
        }

        /// <summary>
        /// The scaled value of a field; setting it changes rawValue only, write() sends it.
        /// </summary>
        public double this[string fieldName]
        {
            get { return field(fieldName).get(rawValue_); }
            set { rawValue_ = field(fieldName).set(rawValue_, value, def_.name); }
        }

        public double firstAndOnlyField
        {
            get
            {
                if (def_.fields.Count != 1)
                    throw new InvalidOperationException("Register " + def_.name + " has " + def_.fields.Count + " fields");
                return def_.fields[0].get(rawValue_);
            }
        }

        public bool hasField(string fieldName)
        {
            return def_.fields.Any(x => string.Equals(x.name, fieldName, StringComparison.OrdinalIgnoreCase));
        }

        public void write()
        {
            device_.writeRaw(def_.address, rawValue_);
        }

        public string getAllFieldnamesNeq0()
        {
            return string.Join(", ", def_.fields.Where(x => x.get(rawValue_) != 0).Select(x => x.name));
        }

        public string getAllFieldnamesWithValues()
        {
            return string.Join(", ", def_.fields.Select(x => x.name + "=" + x.get(rawValue_)));
        }

        public override string ToString()
        {
            return "0x" + rawValue_.ToString("X" + ((def_.width + 3) / 4));
        }

        private FieldDef field(string fieldName)
        {
            FieldDef f = def_.fields.FirstOrDefault(x => string.Equals(x.name, fieldName, StringComparison.OrdinalIgnoreCase));
            if (f == null)
                throw new ArgumentException("Register " + def_.name + " has no field " + fieldName);
            return f;
        }
    }
}
