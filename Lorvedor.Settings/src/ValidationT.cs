using System;
using System.Globalization;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
    // The rule part of ValidationT<T>; min, max and allowEmpty are declared in Validation.cs.
    public partial class ValidationT<T>
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string str = ((string)value)?.Trim();
            if (string.IsNullOrEmpty(str))
            {
                if (allowEmpty)
                    return ValidationResult.ValidResult;
                return new ValidationResult(false, "Please enter a value.");
            }

            T val;
            try
            {
                // Parsed as SettingNumberString parses, so a value that passes here is accepted there.
                val = (T)Convert.ChangeType(str, typeof(T));
            }
            catch
            {
                return new ValidationResult(false, "Input is not a " + typeof(T).Name.Replace("Single", "Float"));
            }

            if (val.CompareTo(min) < 0 || val.CompareTo(max) > 0)
                return new ValidationResult(false, $"Please enter a value in the range {min} - {max}.");
            return ValidationResult.ValidResult;
        }
    }
}
