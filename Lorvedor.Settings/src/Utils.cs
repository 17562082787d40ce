/*
 * Each setting keeps a source value used by the program and a target value the property exposes,
 * converts between them with optional delegates, and validates the target. Every change funnels
 * into setFinally, which raises setting-changed for the source, property-changed for the target
 * and errors-changed for the error text through the owner's ISettingsCallbacks. The subclasses add
 * plain values, strings, ranged numbers, numbers, objects or enums shown as text, enums as
 * integers, and lists edited as one line per item. Also holds the attributes that
 * Settings.collectProperties looks for and a dictionary merge helper.
 */
using Lorvedor.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

namespace Lorvedor.Settings
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Entries of dic overwrite equal keys in basis; basis itself is changed and returned for
        /// chaining, e.g. stored values merged over defaults.
        /// </summary>
        public static Dictionary<string, object> addOrReplace(this Dictionary<string, object> basis, Dictionary<string, object> dic)
        {
            foreach (KeyValuePair<string, object> kvPair in dic)
            {
                basis[kvPair.Key] = kvPair.Value;
            }
            return basis;
        }
    }

    /// <summary>
    /// To be collected by the settings tracker using reflection. This need fields for every public property to be
    /// handled.
    /// </summary>
    public class Persistent : Attribute { }
    public class Validated : Attribute { }
    /// <summary>
    /// Marks a property whose backing field holds a Settings object or a sequence of them;
    /// getPersistentDic recurses into it.
    /// </summary>
    public class Nested : Attribute { }
    /// <summary>
    /// Marks a property that is reported by get and hookSettingChanged but never saved.
    /// </summary>
    public class NotPersistent : Attribute { }

    /// <summary>
    /// A generic setting that keeps track of when it's changed and raises events to the owning tracker
    /// so that it can save the setting to persistent storage.
    /// </summary>
    public abstract class Setting<Source, Target> : ISetting
    {
        public bool hasError => !string.IsNullOrEmpty(error);
        public string error => error_;
        public object sourceValDefaultObj => sourceValDefault_;
        /// <summary>
        /// Set by Settings.init after the first value; before that setSourceIntern writes even
        /// equal values.
        /// </summary>
        public bool isInitialized { get; set; }
        public object sourceValObj => sValue_;
        public object targetValObj => tValue_;
        /// <summary>
        /// A deep copy made by a BinaryFormatter round trip; throws ArgumentException when the
        /// target type is not serializable.
        /// </summary>
        public object targetValObjClone => clone(tValue_);
        public Target targetVal => tValue_;
        public Source sourceVal => sValue_;

        /// <summary>
        /// Null until setCallbacks, and setFinally calls it with ?., so changes made before
        /// registration raise no events.
        /// </summary>
        protected ISettingsCallbacks callbacks_;
        /// <summary>
        /// Also the fallback source: when a target fails validation the source reverts to this
        /// default while the typed text stays as the target.
        /// </summary>
        protected readonly Source sourceValDefault_;
        protected string error_;
        protected Target tValue_;
        protected Source sValue_;
        protected Func<Target, string> validation_;
        /// <summary>
        /// A null conversion means a plain cast through object, which works only when Source and
        /// Target are the same type at runtime.
        /// </summary>
        protected Func<Source, Target> sourceToTarget_;
        protected Func<Target, Source> targetToSource_;

        /// <summary>
        /// No value is set here; both values stay at their type defaults until init or
        /// setDefaultValue runs.
        /// </summary>
        protected Setting(Source sourceValDefault, Func<Target, string> validation, Func<Source, Target> sourceToTarget, Func<Target, Source> targetToSource)
        {
            validation_ = validation;
            sourceToTarget_ = sourceToTarget;
            targetToSource_ = targetToSource;
            sourceValDefault_ = sourceValDefault;
        }

        public void setCallbacks(ISettingsCallbacks callbacks) // Why public?
        {
            callbacks_ = callbacks;
        }

        /// <summary>
        /// Replaces the validator and rechecks the current target, but only after init so that
        /// defaults are not validated.
        /// </summary>
        public void setValidation(string key, Func<Target, string> validation)
        {
            validation_ = validation;
            if (isInitialized) // the check here should ensure that the default values are not called. 
                revalidate(key);
        }

        public void setSource(Source sValue, [CallerMemberName] string key = null)
        {
            // Upper-cases the first letter of the caller name, so a camel-case caller "portName"
            // yields the key "PortName"; an empty key throws IndexOutOfRangeException.
            setSourceIntern(sValue, char.ToUpper(key[0]) + key.Substring(1));
        }

        /// <summary>
        /// Skips unchanged values unless revalidate is true. Example: a validator returning "too
        /// long" keeps the typed text as target, stores the default as source and sets the error; a
        /// valid text is converted to the source and clears the error.
        /// </summary>
        public virtual void setTarget(Target tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if(revalidate || !object.Equals(tValue,tValue_))
            {
                string error = validation_?.Invoke(tValue);

                if (error != null)
                    setFinally(key, tValue, sourceValDefault_, error);
                else
                    setFinally(key, tValue, (targetToSource_ == null) ? (Source)(object)tValue : targetToSource_(tValue), null);
            }
        }

        public void setDefaultValue(string key)
        {
            // Uses the key as passed, with no case change.
            setSourceIntern(sourceValDefault_, key);
        }

        protected virtual void setSourceIntern(Source sValue, string key)
        {
            // Before init the write is forced even when the value equals the current one, so the
            // target and events are produced once.
            if(!isInitialized || !object.Equals(sValue,sValue_))
            {
                // Passing null as error clears any validation error, since a source value is taken
                // as valid.
                setFinally(key, (sourceToTarget_ == null) ? (Target)(object)sValue : sourceToTarget_(sValue), sValue, null);
            }
        }

        // setFinally keeps track of notifactions of property changes.
        protected void setFinally(string key, Target tValue, Source sValue, string error)
        {
            // Source, target and error are compared separately, and each raises its own event only
            // when it changed, in the order setting, property, error.
            if(!object.Equals(sValue_,sValue))
            {
                sValue_ = sValue;
                callbacks_?.raiseSettingChanged(key, sValue_);
            }
            if(!object.Equals(tValue_,tValue))
            {
                tValue_ = tValue;
                callbacks_?.raisePropertyChanged(key);
            }
            // Strings compare by content here, so the same message set twice raises ErrorsChanged
            // only once.
            if(error != error_)
            {
                error_ = error;
                callbacks_?.raiseErrorsChanged(key);
            }
        }

        public void revalidate(string key)
        {
            // Passes true so the equality skip is bypassed; the call is virtual, so the subclass
            // range and parse checks run again.
            setTarget(tValue_, key, true);
        }

        private static T clone<T>(T source)
        {
            if (source == null)
                return default(T);

            // Only the runtime type of the root object is checked; a member that is not
            // serializable still makes Serialize throw.
            if (!source.GetType().IsSerializable)
                throw new ArgumentException("The type must be serializable.", nameof(source));

            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }

    }

    public class SettingPlain<T> : Setting<T, T>
    {
        /// <summary>
        /// No validation and no conversion, so source and target are always the same value.
        /// </summary>
        public SettingPlain(T defaultValue) : base(defaultValue, null, null, null)
        {
        }
    }

    public class SettingStringString : Setting<string, string>
    {
        /// <summary>
        /// Source and target are both strings; the optional converters and validator go unchanged
        /// to the base class.
        /// </summary>
        public SettingStringString
                (string defaultValue, Func<string, string> validation = null, Func<string, string> sourceToTarget = null, Func<string, string> targetToSource = null) :
            base(defaultValue, validation, sourceToTarget, targetToSource)
        {
        }

        public override void setTarget(string tValue, [CallerMemberName]string key = null, bool revalidate = false)
        {
            // Unlike the base, it also runs before init, so the first text is always processed.
            if (!isInitialized || revalidate || !object.Equals(tValue,tValue_))
            {
                // Blank or whitespace text is stored as a null source with no validation and no
                // error. Example: "  " keeps "  " as target, null as source.
                if(string.IsNullOrWhiteSpace(tValue))    // Why not simply stript the value if empty or whitespace as below?
                {
                    setFinally(key, tValue, null, null);
                    return;
                }
                base.setTarget(tValue, key, revalidate);
            }
        }

        protected override void setSourceIntern(string sValue, string key)
        {
            if(!isInitialized || !object.Equals(sValue,sValue_))
            {
                // A null source is shown as empty text, the reverse of the blank rule in
                // setTarget.
                if(sValue == null) // should be the only difference to base...
                {
                    setFinally(key, "", null, null);  
                    return; 
                }
                base.setSourceIntern(sValue, key);
            }
        }
    }

    public class SettingNumber<T> : Setting<T, T> where T : IComparable
    {
        private readonly T min_;
        private readonly T max_;

        /// <summary>
        /// min and max are inclusive bounds compared through IComparable.
        /// </summary>
        public SettingNumber(T defaultValue, T min, T max) : base(defaultValue, null, null, null)
        {
            min_ = min;
            max_ = max;
        }


        public override void setTarget(T tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if (revalidate || !object.Equals(tValue, tValue_))
            {
                try
                {
                    // Example: with min 1 and max 10, 11 gives "Please enter a value in the range
                    // 1 - 10.", keeps 11 as target and reverts the source to the default.
                    if(tValue.CompareTo(min_) < 0 || tValue.CompareTo(max_) > 0)
                    {
                        setFinally(key, tValue, sourceValDefault_, $"Please enter a value in the range {min_} - {max_}.");
                        return;
                    }
                    else
                    {
                        // The validator runs here and again inside base.setTarget, which then
                        // assigns the source by plain cast.
                        string error = validation_?.Invoke(tValue);

                        if(error != null)
                            setFinally(key, tValue, sourceValDefault_, error);
                        else
                            base.setTarget(tValue, key, revalidate);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from CompareTo or the validator become the error text instead of
                    // leaving the setter.
                    setFinally(key, tValue, sourceValDefault_, "Error: "+e.Message);
                }
            }
        }
    }

    public class SettingNumberString<T> : Setting<T,string> where T : IComparable
    {
        private readonly T emptyRep_;
        private readonly T min_;
        private readonly T max_;

        /// <summary>
        /// emptyRep is the source value that stands for empty text in both directions.
        /// </summary>
        public SettingNumberString(T defaultValue, T emptyRep, T min , T max) : base(defaultValue, null, null, null)
        {
            emptyRep_ = emptyRep;
            min_ = min;
            max_ = max;

            // Example: with emptyRep 0, source 0 shows as "" and source 5 as "5".
            sourceToTarget_ = sValue => !object.Equals(sValue, emptyRep_) ? sValue.ToString() : "";
            // Convert.ChangeType parses with the current culture, so the decimal separator follows
            // the user's settings.
            targetToSource_ = tValue =>  !string.IsNullOrWhiteSpace(tValue) ? (T)Convert.ChangeType(tValue, typeof(T)) : emptyRep_;
        }

        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if (revalidate || !object.Equals(tValue,tValue_))
            {
                // Blank text sets the source to emptyRep_ with no error, before any parsing.
                if (string.IsNullOrWhiteSpace(tValue))
                {
                    setFinally(key, tValue, emptyRep_, null);
                    return;
                }

                try
                {
                    // A text that does not parse lands in the outer catch; exceptions in the range
                    // check or base.setTarget land in the inner one.
                    T sValue = targetToSource_(tValue); // targetToSource can throw exceptions.
                    try
                    {
                        if (sValue.CompareTo(min_) < 0 || sValue.CompareTo(max_) > 0)
                        {
                            setFinally(key, tValue, sourceValDefault_, $"Please enter a value in the range {min_} - {max_}.");
                            return;
                        }
                        else
                        {
                            base.setTarget(tValue, key, revalidate);
                        }
                    }
                    catch (Exception e)
                    {
                        setFinally(key, tValue, sourceValDefault_, "Error: "+e.Message);
                        return;
                    }
                }
                catch
                {
                    // Example: T float and "abc" give "Input is not a Float", since the runtime
                    // name Single is replaced.
                    setFinally(key, tValue, sourceValDefault_, "Input is not a "+typeof(T).Name.Replace("Single", "Float"));
                    return;
                }
            }
        }
    }

    public class SettingObjectString<T> : Setting<T, string> where T : class
    {
        private readonly T emptyRep_;

        /// <summary>
        /// As in SettingNumberString, emptyRep stands for empty text both ways.
        /// </summary>
        public SettingObjectString(T defaultValue, T emptyRep) : base(defaultValue, null, null, null)
        {
            emptyRep_ = emptyRep;
            sourceToTarget_ = sValue => !object.Equals(sValue,emptyRep_) ? sValue.ToString() : "";
            // IPAddress is parsed with IPAddress.Parse because Convert.ChangeType cannot produce
            // it.
            targetToSource_ = tValue => !string.IsNullOrWhiteSpace(tValue) ? (typeof(T)==typeof(System.Net.IPAddress) ? (T)(object)(IPAddress.Parse(tValue)) : (T)Convert.ChangeType(tValue, typeof(T))) : emptyRep_;
        }

        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            // Only IPAddress gets its own checks; for other types a conversion failure from
            // targetToSource_ throws out of setTarget.
            if(typeof(T)==typeof(System.Net.IPAddress))
            {
                if(string.IsNullOrWhiteSpace(tValue))
                {
                    setFinally(key, tValue, emptyRep_, null);
                    return;
                }
                else if(!System.Net.IPAddress.TryParse(tValue, out System.Net.IPAddress ip))
                {
                    // The target keeps the invalid text and the source reverts to the default.
                    setFinally(key, tValue, sourceValDefault_, "Not a valid IP-address");
                    return;
                }
            }
            base.setTarget(tValue, key, revalidate);
        }
    }

    public class SettingEnumString<Source> : Setting<Source, string> where Source : System.Enum 
    {
        private readonly Source emptyRep_;

        /// <summary>
        /// Caller converters take precedence; the defaults below fill only the missing ones.
        /// </summary>
        public SettingEnumString(Source defaultValue, Source emptyRep, Func<Source, string> sourceToTarget = null, Func<string, Source> targetToSource = null) : base(defaultValue, null, sourceToTarget, targetToSource)
        {
            emptyRep_ = emptyRep;

            if(sourceToTarget_ == null)
                sourceToTarget_ = sValue => !object.Equals(sValue,emptyRep_) ? sValue.ToString() : "";
            if(targetToSource_ == null)
                targetToSource_ = tValue => !string.IsNullOrWhiteSpace(tValue) ? (Source)Enum.Parse(typeof(Source), tValue) : emptyRep_;
        }
    }

    public class SettingEnumInt<Source> : Setting<Source, int> where Source : System.Enum 
    {
        public SettingEnumInt(Source defaultValue) : base(defaultValue, null, null, null)
        {
            // These casts unbox, which succeeds only when the enum's underlying type is int; an
            // enum member with value 2 shows as 2.
            sourceToTarget_ = sValue => (int)(object)sValue;
            targetToSource_ = tValue => (Source)(object)tValue;
        }
    }

    public class SettingListOfNumberString<T> : Setting<List<T>,string> where T : IComparable
    {
        private readonly T min_;
        private readonly T max_;

        /// <summary>
        /// The default list is the initial source; each line of the text is checked against the
        /// inclusive bounds.
        /// </summary>
        public SettingListOfNumberString(List<T> defaultValue, T min, T max) : base(defaultValue, null, null, null)
        {
            min_ = min;
            max_ = max;
        }

        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if (revalidate || !object.Equals(tValue,tValue_))
            {
                // Split lines
                var sValue = new List<T>();
                string error = null;
                // Splits only where Environment.NewLine occurs; a null text throws
                // ArgumentNullException, and lines joined by another line ending stay one line and
                // fail to parse.
                foreach (var str in System.Text.RegularExpressions.Regex.Split(tValue, Environment.NewLine))
                {
                    // Blank lines are skipped without error, so empty text gives an empty list.
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        try
                        {
                            var val = (T)Convert.ChangeType(str, typeof(T));
                            try
                            {
                                if (val.CompareTo(min_) < 0 || val.CompareTo(max_) > 0)
                                {
                                    // Bad lines are dropped while good ones are kept, and the last
                                    // problem's message wins. Example: with bounds 0 to 10, lines
                                    // "3", "x", "12" give source [3] and the range error.
                                    error = $"At least one line is not in the range {min_} - {max_}.";
                                }
                                else
                                {
                                    sValue.Add(val);
                                }
                            }
                            catch (Exception e)
                            {
                                error = "Error: " + e.Message;
                            }
                        }
                        catch
                        {
                            error = "At least one line is not a " + typeof(T).Name + "!!";
                        }
                    }
                }
                // Unlike the other setters, an error does not revert the source to the default;
                // the valid lines still become the source.
                setFinally(key, tValue, sValue, error);
            }
        }
        protected override void setSourceIntern(List<T> sValue, string key)
        {
            // Lists compare by reference, so a new list with the same contents is still written.
            if (!isInitialized || !object.Equals(sValue,sValue_))
            {
                setFinally(key, string.Join(SysafenExtensions.Utils.nl,sValue), sValue, null);
            }
        }
    }

    public class SettingListOfStringString : Setting<List<string>, string> 
    {
        public SettingListOfStringString
                (List<string> defaultValue, Func<string, string> validation = null, 
                Func<List<string>, string> sourceToTarget = null, Func<string, List<string>> targetToSource = null) :
            base(defaultValue, validation, sourceToTarget, targetToSource) 
        {}

        /// <summary>
        /// Each non-blank line passes through validation_ on its own; failing lines are dropped and
        /// the last line's message becomes the error.
        /// </summary>
        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if (revalidate || !object.Equals(tValue,tValue_))
            {
                // Split lines
                var sValue = new List<string>();
                string error = null;
                foreach (var str in System.Text.RegularExpressions.Regex.Split(tValue, Environment.NewLine))
                {
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        string lineError = validation_?.Invoke(str);
                        if (lineError != null)
                            error = lineError;
                        else
                            sValue.Add(str);
                    }
                }
                setFinally(key, tValue, sValue, error);
            }
        }

        protected override void setSourceIntern(List<string> sValue, string key)
        {
            // Lists compare by reference, so a new list with the same contents is still written.
            if (!isInitialized || !object.Equals(sValue,sValue_))
            {
                setFinally(key, string.Join(SysafenExtensions.Utils.nl, sValue), sValue, null);
            }
        }
    }
}
