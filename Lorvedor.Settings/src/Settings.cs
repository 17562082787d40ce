/*
 * Keeps a settings object's values in three registries filled by collectProperties, which scans
 * the public properties of the runtime type and uses the Persistent, Nested or NotPersistent
 * attribute to find each one's private backing field. Persistent fields hold ISetting objects that
 * get this instance as callbacks, so their changes come back as PropertyChanged, ErrorsChanged and
 * thread-pool setting-changed notifications. init and set write values through the properties, and
 * getPersistentDic turns persistent values and nested Settings into a dictionary tree. save writes
 * that tree with BinaryFormatter, and load reads it back through a binder that limits the types.
 * collectProperties must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Lorvedor.Settings
{
    /// <summary>
    /// This is the main normal way to handle settings.
    /// The main idea here is to use reflection to automatically collect all properties marked "Persistent" (recursively following "nested" properties)
    /// and dealing with saving and loading of the properties as necessary based on the collected information.
    /// </summary>
    public class Settings : INotifyPropertyChanged, INotifyDataErrorInfo, ISettingsCallbacks
    {
        /// <summary>
        /// Raised through raisePropertyChanged, which the settings call from setFinally when a
        /// target value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers are added by hookSettingChanged and invoked from a thread-pool work item, so
        /// they never run on the thread that changed the value.
        /// </summary>
        protected event SettingChangedDelegate settingChanged_;
        /// <summary>
        /// Part of INotifyDataErrorInfo; raised whenever a setting's error text changes, with the
        /// property name as key.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Registers each attributed public property under its name. Example: a Persistent property
        /// "PortName" is paired with the field "portName_". Properties with none of the three
        /// attributes are ignored.
        /// </summary>
        public void collectProperties()
        {
            foreach(PropertyInfo property in (this.GetType()).GetProperties())
            {
                string key = property.Name;
                // Already registered keys are skipped, so calling this twice adds nothing and
                // Dictionary.Add never throws on a duplicate.
                if(!persistentSettings.ContainsKey(key) && !nestedFields.ContainsKey(key) && !notPersistentFields.ContainsKey(key)) // I cannot see how or why this should happen
                {
                    // When a property carries several of these attributes, the else-if chain lets
                    // Persistent win over Nested and Nested over NotPersistent.
                    Attribute persistent = Attribute.GetCustomAttribute(property, typeof(Persistent));
                    Attribute nested = Attribute.GetCustomAttribute(property, typeof(Nested));
                    Attribute notPersistent = Attribute.GetCustomAttribute(property, typeof(NotPersistent));

                    if(persistent != null)
                    {
                        // Lower-cases only the first letter and appends an underscore, e.g.
                        // "BaudRate" becomes "baudRate_".
                        string name = key.Substring(0,1).ToLower()+key.Substring(1)+"_";
                        // Only non-public instance fields are searched, so a public backing field
                        // is not found and the throw below follows.
                        FieldInfo field = (this.GetType()).GetField(name,BindingFlags.Instance | BindingFlags.NonPublic);
                        if(field == null)
                            throw new Exception($"Field {name} not found in Settings");
                        ISetting setting =  (ISetting)(field.GetValue(this));
                        // A null field value is skipped without error; the key stays unregistered,
                        // so a later call looks at it again.
                        if(setting != null)
                        {
                            // Points the setting's notifications at this instance, so its
                            // setFinally calls surface as this object's events.
                            setting.setCallbacks(this);
                            persistentSettings.Add(key, setting);
                        }
                    }
                    else if(nested != null)
                    {
                        string name = key.Substring(0,1).ToLower()+key.Substring(1)+"_";
                        FieldInfo field = (this.GetType()).GetField(name,BindingFlags.Instance | BindingFlags.NonPublic);
                        if(field == null)
                            throw new Exception("");
                        // Only the FieldInfo is kept, and the field is read on each use, so a
                        // nested object assigned later is still seen by get and getPersistentDic.
                        nestedFields.Add(key, field);
                    }
                    else if(notPersistent != null)
                    {
                        string name = key.Substring(0,1).ToLower()+key.Substring(1)+"_";
                        FieldInfo field = (this.GetType()).GetField(name,BindingFlags.Instance | BindingFlags.NonPublic);
                        if(field == null)
                            throw new Exception($"The nonpersistent setting {key} is missing it's field {name}");
                        notPersistentFields.Add(key, field);
                    }
                }
            }
        }

        /// <summary>
        /// Gives every registered persistent setting a first value: the stored one when dicSettings
        /// has the key, otherwise the source default. Values go through the property setter, so the
        /// property's own handling runs. Keys in dicSettings that are not persistent settings,
        /// including nested ones, are ignored here.
        /// </summary>
        public virtual void init(Dictionary<string, object> dicSettings)
        {
            foreach(var kvPair in persistentSettings)
            {
                if(dicSettings.ContainsKey(kvPair.Key))
                {
                    PropertyInfo property = this.GetType().GetProperty(kvPair.Key);
                    if(property != null)
                    {
                        try
                        {
                            // A stored value of the wrong type makes SetValue throw, and the catch
                            // falls back to the default.
                            property.SetValue(this, dicSettings[kvPair.Key]);
                        }
                        catch(Exception)
                        {
                            property.SetValue(this, persistentSettings[kvPair.Key].sourceValDefaultObj);
                        }
                    }
                }
                else
                {
                    PropertyInfo property = this.GetType().GetProperty(kvPair.Key);
                    if(property != null)
                    {
                        try
                        {
                            // The default is of the Source type while the property may be of the
                            // Target type, e.g. a number whose property is text; that makes
                            // SetValue throw, so the default is then applied directly to the
                            // setting.
                            property.SetValue(this,persistentSettings[kvPair.Key].sourceValDefaultObj);
                        }
                        catch(Exception)
                        {
                            // The property is the text target while the default is the source value.
                            persistentSettings[kvPair.Key].setDefaultValue(kvPair.Key);
                        }
                    }
                }

                // Until this flag is set, setSourceIntern writes even an equal value and
                // setValidation skips revalidation.
                persistentSettings[kvPair.Key].isInitialized = true;
            }
        }

        /// <summary>
        /// Resets each persistent setting to its source default through the setting itself,
        /// bypassing the property setters.
        /// </summary>
        public virtual void setDefaults()
        {
            foreach(var kvPair in persistentSettings)
            {
                kvPair.Value.setDefaultValue(kvPair.Key);
            }
        }

        /// <summary>
        /// Assigns every key that names a public property, persistent or not, except Nested ones.
        /// Unknown keys are ignored, and keys absent from dic keep their values, unlike init.
        /// </summary>
        public void set(Dictionary<string, object> dic)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, object> kvPair in dic)
            {
                PropertyInfo property = this.GetType().GetProperty(kvPair.Key);
                if (property != null)
                {
                    System.Attribute nested = System.Attribute.GetCustomAttribute(property, typeof(Nested));
                    if (nested == null)
                    {
                        try
                        {
                            property.SetValue(this, kvPair.Value);
                        }
                        catch (Exception)
                        {
                            // should not happen
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First replays the current value of every registered key to the new handler,
        /// synchronously on the calling thread, and only then subscribes it, so later changes
        /// arrive through the thread pool. Persistent entries report their source value.
        /// </summary>
        public void hookSettingChanged(SettingChangedDelegate settingChangedHandler)
        {
            foreach(var item in persistentSettings)
            {
                // A null handler makes every replay call a no-op, and adding null to the event
                // changes nothing.
                settingChangedHandler?.Invoke(item.Key,item.Value.sourceValObj);
            }

            foreach(var kvPair in nestedFields)
            {
                settingChangedHandler?.Invoke(kvPair.Key,kvPair.Value.GetValue(this));
            }

            foreach(var kvPair in notPersistentFields)
            {
                settingChangedHandler?.Invoke(kvPair.Key,kvPair.Value.GetValue(this));
            }
            
            settingChanged_ += settingChangedHandler;
        }

        public void unhookSettingChanged(SettingChangedDelegate settingChangedHandler)
        {
            settingChanged_ -= settingChangedHandler;
        }

        /// <summary>
        /// Reruns validation on the setting's current target even if it is unchanged, e.g. after
        /// something it depends on has changed; unknown keys are ignored.
        /// </summary>
        public void revalidate(string key)
        {
             if(persistentSettings.ContainsKey(key))
                persistentSettings[key].revalidate(key);
        }

        // Send out information on PropertyChanged
        public void raisePropertyChanged(string key)  
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
        }

        // Send out information on settingChanged on a different thread.
        public void raiseSettingChanged(string key, object value)  
        {
            // Each change is queued as its own work item, so two quick changes can reach handlers
            // in either order.
            ThreadPool.QueueUserWorkItem(_ => settingChanged_?.Invoke(key, value));
        }

        // Send out information on ErrorChanged
        public void raiseErrorsChanged(string key)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(key));
        }

        /// <summary>
        /// For NotPersistent property setters; CallerMemberName supplies the property name as key.
        /// Nothing is written or raised when object.Equals finds the values equal, and a valueNew
        /// of another type throws InvalidCastException before any event.
        /// </summary>
        protected void setNotPersistent<T>(ref T value, object valueNew, [CallerMemberName] string key = null)
        {
            if(!object.Equals(value, valueNew))
            {
                value = (T)valueNew;
                raisePropertyChanged(key);
                raiseSettingChanged(key,valueNew);
            }
        }

        // Query errors
        public bool HasErrors => persistentSettings.Any(x => !string.IsNullOrEmpty(x.Value.error));
        /// <summary>
        /// Returns null for an empty name, an unknown key or a setting without error, otherwise a
        /// one-element array; object-level errors are never reported.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return string.IsNullOrEmpty(propertyName) || !persistentSettings.ContainsKey(propertyName) || string.IsNullOrEmpty(persistentSettings[propertyName].error) ?
                null :
                new string[] { persistentSettings[propertyName].error };
        }

        /// <summary>
        /// Upper-cases the first letter, so "portName" finds "PortName". An unknown key throws
        /// KeyNotFoundException and an empty key throws ArgumentOutOfRangeException.
        /// </summary>
        public bool hasError(string key) // What is the point of this one?
        {
            key = key.Substring(0, 1).ToUpper() + key.Substring(1);
            return !string.IsNullOrEmpty(persistentSettings[key].error);
        }

        /// <summary>
        /// Looks up the key exactly as given; an unknown key throws KeyNotFoundException.
        /// </summary>
        public bool hasError(string key, out string error)
        {
            if(string.IsNullOrEmpty(persistentSettings[key].error))
            {
                error = null;
                return false;
            }
            error = persistentSettings[key].error;
            return true;
        }

        /// <summary>
        /// Builds one line per failing setting from key, current target text and error, e.g.
        /// "Speed: 'abc': Input is not a Int32".
        /// </summary>
        public bool hasError(out List<string> errors)
        {
            errors = new List<string>();
            foreach(var kvPair in persistentSettings)
            {
                if(!string.IsNullOrEmpty(kvPair.Value.error))
                {
                    errors.Add(kvPair.Key+": '"+persistentSettings[kvPair.Key].targetValObj.ToString()+"': "+kvPair.Value.error);
                }
            }

            return errors.Count > 0;
        }

        /// <summary>
        /// Stores each setting's target value, not its source, e.g. the text of a number-as-text
        /// setting, which init later hands back to that property. Values are cloned, so later edits
        /// to a live setting leave the returned dictionary unchanged.
        /// </summary>
        public Dictionary<string, object> getPersistentDic()
        {
            var dic = new Dictionary<string, object>();
            foreach (var kvPair in persistentSettings)
            {
                dic.Add(kvPair.Key, kvPair.Value.targetValObjClone);
            }

            foreach (var kvPair in nestedFields)
            {
                // Any nested field whose type implements IEnumerable is read as a sequence of
                // Settings; the foreach cast throws InvalidCastException for any other element.
                if(kvPair.Value.FieldType.GetInterfaces().Contains(typeof(IEnumerable)))
                {
                    var subList = new List<Dictionary<string, object>>();
                    foreach(Settings x in (IEnumerable)kvPair.Value.GetValue(this))
                    {
                        subList.Add(x.getPersistentDic());
                    }
                    dic.Add(kvPair.Key, subList);
                }
                else if(kvPair.Value.FieldType == typeof(Settings) || kvPair.Value.FieldType.IsSubclassOf(typeof(Settings)))
                {
                    // A nested Settings field that holds null throws NullReferenceException here.
                    dic.Add(kvPair.Key, ((Settings)kvPair.Value.GetValue(this)).getPersistentDic());
                }
            }

            return dic;
        }

        // Should this be here in this project?
        public void saveToAppData(string filename)
        {
            // Places the file in a fixed subfolder of the user's roaming application data folder.
            Dictionary<string,object> dic = getPersistentDic();
            string folderAndFilename = Path.Combine(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "CyveTro"), filename);
            save(dic,folderAndFilename);
        }

        public bool containsKey(string key)
        {
            // True for a key in any of the three registries.
            return persistentSettings.ContainsKey(key) || nestedFields.ContainsKey(key) || notPersistentFields.ContainsKey(key); 
        }

        /// <summary>
        /// Persistent keys return the source value, whereas getPersistentDic stores the target
        /// value. An unknown key returns null, which callers cannot tell from a stored null.
        /// </summary>
        public object get(string key)
        {
            if(persistentSettings.ContainsKey(key))
            {
                return persistentSettings[key].sourceValObj;
            }
            else if(nestedFields.ContainsKey(key))
            {
                return nestedFields[key].GetValue(this);
            }
            else if(notPersistentFields.ContainsKey(key))
            {
                return notPersistentFields[key].GetValue(this);
            }
            else
                return null;
        }

        // Should these be here in this project?
        public static Dictionary<string, object> loadFromAppData(Type type)
        {
            // Derives the filename from the short type name, e.g. a type named MainSettings uses
            // "MainSettings.settings".
            return loadFromAppData(type.Name+".settings");
        }

        public static Dictionary<string, object> loadFromAppData(string filename)
        {
            // Same folder as saveToAppData, so a file saved under a name is read back under that
            // name.
            return load( Path.Combine(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "CyveTro"), filename) );
        }

        /// <summary>
        /// A missing file, an unreadable file or a rejected type all give an empty dictionary, so
        /// init then falls back to the defaults.
        /// </summary>
        public static Dictionary<string, object> load(string folderAndFilename)
        {
            if(!File.Exists(folderAndFilename))
                return new Dictionary<string, object>();

            try
            {
                byte[] data = File.ReadAllBytes(folderAndFilename);
                BinaryFormatter bf = new BinaryFormatter();
                // The binder must be set before Deserialize so that every type named in the stream
                // passes BindToType.
                bf.Binder = new SettingsFileBinder();
                MemoryStream ms = new MemoryStream(data);
                return (Dictionary<string, object>)bf.Deserialize(ms);
            }
            catch(Exception)
            {
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// A settings file may only name the types that settings are saved as: primitives, strings, enums,
        /// the dictionaries and lists that hold them, and plain values whose fields are such (a Roi).
        /// Any other type makes the file unreadable, so that no other type is made while reading it.
        /// </summary>
        private class SettingsFileBinder : SerializationBinder
        {
            /// <summary>
            /// Throws for every type it does not allow; load catches the SerializationException and
            /// returns an empty dictionary.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null when the name cannot be resolved, which is treated
                // like a refused type.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if(type == null || !isSettingType(type))
                    throw new SerializationException("A settings file cannot hold the type " + typeName);
                return type;
            }

            /// <summary>
            /// Decides recursively: arrays by element type, generics by their definition and all
            /// type arguments. Example: List&lt;Dictionary&lt;string, object&gt;&gt; as written for
            /// nested settings passes, through List, then Dictionary, then string and object.
            /// </summary>
            private static bool isSettingType(Type type)
            {
                if(type.IsArray)
                    return isSettingType(type.GetElementType());
                if(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(object))
                    return true;
                if(type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    // A serialized Dictionary also names its comparer, so the type of the default
                    // string comparer is let through when it is generic and string passes the
                    // argument check.
                    return (definition == typeof(Dictionary<,>) || definition == typeof(List<>) || definition == typeof(KeyValuePair<,>) ||
                            type == EqualityComparer<string>.Default.GetType()) && type.GetGenericArguments().All(isSettingType);
                }
                // ISerializable and IObjectReference types are refused because the formatter would
                // run their own deserialization constructor or GetRealObject. The rest must be
                // flat: a struct with two int fields passes, one with a field of struct type
                // fails.
                return type.IsSerializable && !typeof(ISerializable).IsAssignableFrom(type) && !typeof(IObjectReference).IsAssignableFrom(type) &&
                       type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string));
            }
        }

        /// <summary>
        /// An empty dictionary deletes the file instead of writing one, and delete failures are
        /// ignored. The data is serialized to memory first, so a serialization exception leaves the
        /// old file untouched; the folder is created when missing.
        /// </summary>
        public static void save(Dictionary<string, object> dic, string folderAndFilename)
        {
            if(dic.Count == 0)
            {
                try {File.Delete(folderAndFilename);} catch {}
                return;
            }
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, dic);
            Directory.CreateDirectory(Path.GetDirectoryName(folderAndFilename));
            File.WriteAllBytes(folderAndFilename, ms.ToArray());
        }

        /// <summary>
        /// Will try and get a value based on key from dicSettings and return as T. If either fails it returns defaultValue instead.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="dicSettings"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T tryGetSetting<T>(string key, Dictionary<string, object> dicSettings, T defaultValue)
        {
            // Only a missing key yields defaultValue; a present value is cast directly to T, which
            // throws InvalidCastException for a value of another type.
            if (dicSettings.ContainsKey(key))
                return (T)dicSettings[key];
            else
                return defaultValue;
        }

        /// <summary>
        /// Keyed by property name; errors, init, saving and replay to handlers all work from this
        /// registry.
        /// </summary>
        protected readonly Dictionary<string, ISetting> persistentSettings = new Dictionary<string, ISetting>();
        /// <summary>
        /// Backing fields of Nested properties, read again on each use.
        /// </summary>
        protected readonly Dictionary<string, FieldInfo> nestedFields = new Dictionary<string, FieldInfo>();
        /// <summary>
        /// Backing fields of NotPersistent properties; get and hookSettingChanged report them, but
        /// they are never saved.
        /// </summary>
        protected readonly Dictionary<string, FieldInfo> notPersistentFields = new Dictionary<string, FieldInfo>();
    }
}
