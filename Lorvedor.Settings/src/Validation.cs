/*
 * Offers two kinds of checks: static functions that return null for valid input or an error
 * message, fitting a setting's Func<string, string> validator, and WPF ValidationRule classes that
 * return a ValidationResult for bindings.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
    // As validation which is not class specific, just returns an error very clearly. :) :) :)
    public static class Validation
    {
        public static string filenameValidation(string filename)
        {
            return null;
        }
        /// <summary>
        /// The message is followed by the checked path, so the user sees which file is missing.
        /// </summary>
        public static string fileExistsValidation(string filename)
        {
            if(System.IO.File.Exists(filename))
                return null;
            else
                return "File does not exist:" + SysafenExtensions.Utils.nl + filename;
        }
        public static string pathExists(string path)
        {
            // Directory.Exists is false for a null or empty path, so those return the message.
            if(System.IO.Directory.Exists(path))
                return null;
            else
                return "Directory doesn't exist" + SysafenExtensions.Utils.nl + path;
        }
    }

    public partial class ValidationT<T> : ValidationRule where T : IComparable
    {
        public T min { get; set; }
        public T max { get; set; }
        public bool allowEmpty { get; set; } = true;

    }

    /// <summary>
    /// Closed subclasses of the generic rule, since XAML cannot instantiate a generic type
    /// directly.
    /// </summary>
    public class IntValidation : ValidationT<int> { }
    public class FloatValidation : ValidationT<float> { }
    public class DoubleValidation : ValidationT<double> { }
    

    public class PathExistsValidation : System.Windows.Controls.ValidationRule
    {
        public PathExistsValidation() : base()
        {

        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Directory.Exists is false for null or empty text, so an empty value fails this rule.
            if(System.IO.Directory.Exists((string)value))
                return ValidationResult.ValidResult;
            else
                return new ValidationResult(false, "Directory doesn't exist");
        }
    }
    public class FileExistsValidation : System.Windows.Controls.ValidationRule
    {
        public bool allowEmpty { get; set; } = true;

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // With allowEmpty left at true, a blank field is valid before any file check.
            if(allowEmpty && string.IsNullOrWhiteSpace((string)value))
                return ValidationResult.ValidResult;
            if(System.IO.File.Exists((string)value))
                return ValidationResult.ValidResult;
            else
                return new ValidationResult(false, "File doesn't exist");
        }

    }
    public class IpAddressValidation : System.Windows.Controls.ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Surrounding spaces are trimmed before parsing, and an empty result is valid.
            string str = ((string)value).Trim();

            if(string.IsNullOrWhiteSpace(str))
                return ValidationResult.ValidResult;

            if(IPAddress.TryParse(str, out IPAddress address))
                return ValidationResult.ValidResult;
            else
                return new ValidationResult(false, "Not a valid IP address");
        }
    }

    /// <summary>
    /// A closed type so the StopBits rule can be used from XAML.
    /// </summary>
    public class StopBitsValidation : EnumValidation<System.IO.Ports.StopBits>
    {
        public StopBitsValidation() : base()
        {
        }
    }
    public class ParityValidation : EnumValidation<System.IO.Ports.Parity>
    {
        public ParityValidation() : base()
        {
        }
    }

    // https://stackoverflow.com/questions/12877474/data-binding-an-enum-to-a-combo-box-in-wpf
    public class EnumValidation<T> : System.Windows.Controls.ValidationRule where T : struct
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
			// Enum.TryParse also accepts numeric text, so IsDefined rejects numbers without a
			// member; for Parity "Even" passes, while "99" and "even" fail, as this overload is
			// case-sensitive.
			if (Enum.TryParse<T>(((string)value).Trim(), out var enumValue) && Enum.IsDefined(typeof(T), enumValue))
			{
				return ValidationResult.ValidResult;
			}
			else
			{
                return new ValidationResult(false, "Not a valid stop bit");
			}
        }

    }
}
