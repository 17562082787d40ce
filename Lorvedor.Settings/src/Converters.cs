/*
 * Provides WPF value converters that turn bound setting values into display strings, booleans,
 * visibilities and brushes, and back again. The generic bases hold a few fixed value/label slots.
 * Convert tries the slots in order and returns the first configured match, or else a fallback such
 * as ToString, parsing or a default value. ConvertBack runs the same lookup in reverse, trimming
 * text first. The closed subclasses either just fix the type arguments or preset the true/false
 * results in their constructors, while the regex converters test a string against a pattern and
 * throw from ConvertBack.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Lorvedor.Settings
{
	[ValueConversion(typeof(StopBits), typeof(string))]
	public class StopBitsToStringConverter : EnumToStringConverter<StopBits>
	{
	}

	[ValueConversion(typeof(Parity), typeof(string))]
	public class ParityToStringConverter : EnumToStringConverter<Parity>
	{
	}

	/// <summary>
	/// Maps up to three enum values to custom labels and falls back to the enum member name. For
	/// example, with propVal1=StopBits.One and guiVal1="1", One shows as "1" and "1" converts back
	/// to One, while Two shows as "Two".
	/// </summary>
	public class EnumToStringConverter<T> : IValueConverter where T : struct
	{
		/// <summary>
		/// Slot 0 is protected, so only a subclass can set it; slots 1 and 2 are public. A slot
		/// counts only when its label is non-null.
		/// </summary>
		protected T   propVal0 { get; set; }
		public    T   propVal1 { get; set; }
		public    T   propVal2 { get; set; }
		protected string guiVal0 { get; set; }
		public    string guiVal1 { get; set; }
		public    string guiVal2 { get; set; }
		public object Convert(object  value,
							  Type    targetType,
							  object parameter,
							  CultureInfo culture)
		{
			T enumVal=(T)value;

			// Slots are tried in the order 0, 1, 2, so if two slots share a value the lower slot's
			// label wins.
			if((guiVal0!=null) &&
			   (Object.Equals(propVal0, enumVal)))
			{
				return guiVal0;
			}
			if((guiVal1!=null) &&
			   (Object.Equals(propVal1, enumVal)))
			{
				return guiVal1;
			}
			if((guiVal2!=null) &&
			   (Object.Equals(propVal2, enumVal)))
			{
				return guiVal2;
			}
			return enumVal.ToString();
		}

		public object ConvertBack(object  value,
								  Type    targetType,
								  object parameter,
								  CultureInfo culture)
		{
			string str=(string)value;
			// Trimming lets " 1 " match a label of "1". A null string matches no label and reaches
			// Enum.Parse, which throws for null.
			if(str!=null)
			{
				str=str.Trim();
			}

			if((guiVal0!=null) &&
			   (guiVal0==str))
			{
				return propVal0;
			}
			if((guiVal1!=null) &&
			   (guiVal1==str))
			{
				return propVal1;
			}
			if((guiVal2!=null) &&
			   (guiVal2==str))
			{
				return propVal2;
			}
			// Unmatched text must be a member name (case-sensitive) or a numeric value, otherwise
			// Enum.Parse throws.
			return Enum.Parse(typeof(T), str);
		}
	}

	[ValueConversion(typeof(string), typeof(string))]
	public class StringToStringConverter : TToStringConverter<string>
	{
	}

	[ValueConversion(typeof(double), typeof(string))]
	public class DoubleToStringConverter : TToStringConverter<double>
	{
	}

	[ValueConversion(typeof(float), typeof(string))]
	public class FloatToStringConverter : TToStringConverter<float>
	{
	}

	[ValueConversion(typeof(int), typeof(string))]
	public class IntToStringConverter : TToStringConverter<int>
	{
	}

	[ValueConversion(typeof(UInt16), typeof(string))]
	public class Uint16ToStringConverter : TToStringConverter<UInt16>
	{
	}

	[ValueConversion(typeof(byte), typeof(string))]
	public class ByteToStringConverter : TToStringConverter<byte>
	{
	}

    [ValueConversion(typeof(float), typeof(Visibility))]
    public class FloatToVisibilityConverter : TToVConverter<float, Visibility>
    {
        
    }

	/// <summary>
	/// Uses the same slot scheme as the enum converter but for any T, including reference types
	/// such as string; unmatched values fall back to ToString and Convert.ChangeType.
	/// </summary>
	public class TToStringConverter<T> : IValueConverter
	{
		protected T   propVal0 { get; set; }
		public    T   propVal1 { get; set; }
		public    T   propVal2 { get; set; }
		protected string guiVal0 { get; set; }
		public    string guiVal1 { get; set; }
		public    string guiVal2 { get; set; }
		public object Convert(object        value,
							  Type          targetType,
							  object        parameter,
							  CultureInfo   culture)
		{
			T val=(T)value;

			if((guiVal0!=null) &&
			   (Object.Equals(propVal0, val)))
			{
				return guiVal0;
			}
			if((guiVal1!=null) &&
			   (Object.Equals(propVal1, val)))
			{
				return guiVal1;
			}
			if((guiVal2!=null) &&
			   (Object.Equals(propVal2, val)))
			{
				return guiVal2;
			}

			// For a reference T such as string, a null value gives null. The culture argument is
			// ignored, so numbers format with the thread's current culture.
			return (val!=null ? val.ToString() : null);
		}

		public object ConvertBack(object      value,
								  Type        targetType,
								  object      parameter,
								  CultureInfo culture)
		{
			string guiVal=(string)value;
			if(guiVal!=null)
			{
				guiVal=guiVal.Trim();
			}

			if((guiVal0!=null) &&
			   (guiVal0==guiVal))
			{
				return propVal0;
			}
			if((guiVal1!=null) &&
			   (guiVal1==guiVal))
			{
				return propVal1;
			}
			if((guiVal2!=null) &&
			   (guiVal2==guiVal))
			{
				return propVal2;
			}

			// The null check looks at the untrimmed value, then the trimmed text goes through
			// Convert.ChangeType, so " 42 " becomes int 42. Text that does not parse, such as ""
			// for int, throws FormatException, and an out-of-range value such as "300" for byte
			// throws OverflowException.
			return (value!=null ? System.Convert.ChangeType(guiVal, typeof(T)) : null);
		}
	}

	[ValueConversion(typeof(string), typeof(bool))]
	public class StringToBoolConverter : IValueConverter
	{
		public string
			regexPattern { get; set; }
		public string
			regexAntiPattern  { get; set; }

		public object Convert(object     value,
							  Type       targetType,
							  object     parameter,
							  CultureInfo culture)
		{
			string val=(string)value;
			// regexPattern takes precedence, so when both are set regexAntiPattern is ignored;
			// with neither set the result is false. A match anywhere in the string counts unless
			// the pattern is anchored.
			if(regexPattern!=null)
			{
				return Regex.IsMatch(val, regexPattern);
			}
			if(regexAntiPattern!=null)
			{
				return !Regex.IsMatch(val, regexAntiPattern);
			}
			return false;
		}

		public object ConvertBack(object      value,
								  Type        targetType,
								  object      parameter,
								  CultureInfo   culture)
		{

			throw new NotImplementedException("StringToBoolConverter");
		}
	}

	[ValueConversion(typeof(string), typeof(Visibility))]
	public class StringToVisibilityConverter : IValueConverter
	{
		public string
			regexPattern { get; set; }
		public string
			regexAntiPattern  { get; set; }

		public object Convert(object     value,
							  Type       targetType,
							  object     parameter,
							  CultureInfo culture)
		{
			string val=(string)value;
			// Uses the same precedence as StringToBoolConverter; with no pattern set the element
			// is Collapsed.
			if(regexPattern!=null)
			{
				return Regex.IsMatch(val, regexPattern) ? Visibility.Visible : Visibility.Collapsed;
			}
			if(regexAntiPattern!=null)
			{
				return Regex.IsMatch(val, regexAntiPattern) ? Visibility.Collapsed : Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		public object ConvertBack(object      value,
								  Type        targetType,
								  object      parameter,
								  CultureInfo   culture)
		{

			throw new NotImplementedException("StringToVisibilityConverter");
		}
	}

	/// <summary>
	/// Maps up to four values of T to values of V in both directions, and sends anything unmatched
	/// to the Default pair.
	/// </summary>
	public class TToVConverter<T, V> : IValueConverter
	{
		protected T   propVal0 { get; set; }
		public    T   propVal1 { get; set; }
		public    T   propVal2 { get; set; }
		public    T   propVal3 { get; set; }
		public    T   propValDefault { get; set; }
		protected V   guiVal0 { get; set; }
		public    V   guiVal1 { get; set; }
		public    V   guiVal2 { get; set; }
		public    V   guiVal3 { get; set; }
		public    V   guiValDefault { get; set; }
		public object Convert(object        value,
							  Type          targetType,
							  object        parameter,
							  CultureInfo   culture)
		{
			T val=(T)value;

			// A slot counts only when its V value differs from default(V). For Visibility that
			// default is Visible, so a slot mapped to Visible is skipped and Visible can only come
			// from guiValDefault. With propVal1=0f, guiVal1=Collapsed and guiValDefault=Visible,
			// 0f becomes Collapsed and 2.5f becomes Visible.
			if(!Object.Equals(guiVal0, default(V)) &&
			   (Object.Equals(propVal0, val)))
			{
				return guiVal0;
			}
			if(!Object.Equals(guiVal1, default(V)) &&
			   (Object.Equals(propVal1, val)))
			{
				return guiVal1;
			}
			if(!Object.Equals(guiVal2, default(V)) &&
			   (Object.Equals(propVal2, val)))
			{
				return guiVal2;
			}
			if(!Object.Equals(guiVal3, default(V)) &&
			   (Object.Equals(propVal3, val)))
			{
				return guiVal3;
			}
			return guiValDefault;
		}

		public object ConvertBack(object      value,
								  Type        targetType,
								  object      parameter,
								  CultureInfo   culture)
		{
			// Compares V values in the same slot order; an unmatched value, including default(V),
			// yields propValDefault.
			V guiVal=(V)value;

			if(!Object.Equals(guiVal0, default(V)) &&
			   (Object.Equals(guiVal0, guiVal)))
			{
				return propVal0;
			}
			if(!Object.Equals(guiVal1, default(V)) &&
			   (Object.Equals(guiVal1, guiVal)))
			{
				return propVal1;
			}
			if(!Object.Equals(guiVal2, default(V)) &&
			   (Object.Equals(guiVal2, guiVal)))
			{
				return propVal2;
			}
			if(!Object.Equals(guiVal3, default(V)) &&
			   (Object.Equals(guiVal3, guiVal)))
			{
				return propVal3;
			}
			return propValDefault;
		}
	}

	[ValueConversion(typeof(string), typeof(string))]
	public class SerialNrConverter : IValueConverter
	{
		public object Convert(object     value,
							  Type       targetType,
							  object      parameter,
							  CultureInfo culture)
		{
			// A null serial number shows as an empty box, and ConvertBack turns blank or
			// whitespace-only text back into null, so null round-trips.
			if(value == null)
			{
				return "";
			}

			return (string)value;
		}

		public object ConvertBack(object      value,
								  Type        targetType,
								  object      parameter,
								  CultureInfo   culture)
		{
			string guiVal=((string)value).Trim();
			if(guiVal == "")
			{
				return null;
			}
			return guiVal;
		}
	}

	/// <summary>
	/// Maps true to TrueValue and false to FalseValue. ConvertBack gives true only for a value
	/// equal to TrueValue, so a TrueValue of null maps null back to true.
	/// </summary>
	public class BoolToTConverter<T> : IValueConverter
	{
		public    T   TrueValue { get; set; }
		public    T   FalseValue { get; set; }
		public object Convert(object      value,
							  Type        targetType,
							  object      parameter,
							  CultureInfo culture)
		{
			// Only a boxed true selects TrueValue; null or any non-bool value gives FalseValue.
			return (value is bool && (bool)value) ? TrueValue : FalseValue;
		}

		public object ConvertBack(object      value,
								  Type        targetType,
								  object      parameter,
								  CultureInfo culture)
		{
			// Boxed values compare by value, so for BoolToIntConverter with TrueValue 1, a bound 1
			// gives true and 0 or 2 gives false.
			return Object.Equals(value, TrueValue);
		}
	}

	[ValueConversion(typeof(bool), typeof(string))]
	public class BoolToStringConverter : BoolToTConverter<string>
	{
	}

	[ValueConversion(typeof(bool), typeof(int))]
	public class BoolToIntConverter : BoolToTConverter<int>
	{
	}

	[ValueConversion(typeof(bool), typeof(Visibility))]
	public class TrueToVisibleConverter : BoolToTConverter<Visibility>
	{
		public TrueToVisibleConverter()
		{
			TrueValue=Visibility.Visible;
			FalseValue=Visibility.Collapsed;
		}
	}

	[ValueConversion(typeof(bool), typeof(Visibility))]
	public class FalseToVisibleConverter : BoolToTConverter<Visibility>
			{
		public FalseToVisibleConverter()
		{
			TrueValue=Visibility.Collapsed;
			FalseValue=Visibility.Visible;
		}
	}

	[ValueConversion(typeof(bool), typeof(SolidColorBrush))]
	public class BoolToSolidColorBrushConverter : BoolToTConverter<SolidColorBrush>
	{
		public BoolToSolidColorBrushConverter()
		{
			// A true input yields a null brush and false yields orange. ConvertBack gives true for
			// null and false for anything else, including orange.
			TrueValue=null;
			FalseValue=Brushes.Orange;
		}
	}
}
