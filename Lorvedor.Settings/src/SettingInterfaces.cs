/*
 * Declares the contract each setting object meets: default, source and target values, error state,
 * and a callback sink given through setCallbacks. It also declares the property, value and error
 * notifications a settings owner offers, plus a matching value-change delegate.
 */
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
#region Interfaces
    public interface ISetting
    {
        void setCallbacks(ISettingsCallbacks callbacks);
        void revalidate(string key);
        string error { get; }
        object sourceValDefaultObj { get; }
        object sourceValObj { get; }
        object targetValObj { get; }
        object targetValObjClone { get; }
        bool isInitialized { get; set; }
        bool hasError { get; }
        void setDefaultValue(string key);
    }

    public interface ISettingsCallbacks
    {
        void raisePropertyChanged(string key);
        void raiseSettingChanged(string key, object value);
        void raiseErrorsChanged(string key);
    }
#endregion

#region Delegates
    public delegate void SettingChangedDelegate(string key, object value);
#endregion

}
