/*
 * Defines WPF validation rules for text input: fixed formats for PON and serial numbers, a
 * configurable regex, and a wrapper around a caller-supplied predicate. Each rule returns
 * ValidResult or a failed result carrying a short message.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
	public class PonValidation : ValidationRule
	{
		private readonly bool allowEmpty_;
		
		public PonValidation(bool allowEmpty)
		{
			allowEmpty_=allowEmpty;
		}

		public override ValidationResult Validate(object value,
												  CultureInfo cultureInfo)
		{
			string s=((string)(value)).Trim();

			if(allowEmpty_ &&
			   string.IsNullOrWhiteSpace(s))
			{
				return ValidationResult.ValidResult;
			}
			// Accepts three digits, a dash and four digits, with an optional dash and one more
			// digit. "123-4567" and "123-4567-8" pass, while "123-4567-89" fails.
			if(Regex.IsMatch(s, @"^\s*\d{3}-\d{4}(-\d)?\s*$"))
			{
				return ValidationResult.ValidResult;
			}
			return new ValidationResult(false, "Not a valid PON");
		}
	}

	public class SerialNrValidation : ValidationRule
	{
		public override ValidationResult Validate(object value,
												  CultureInfo cultureInfo)
		{
			string s=((string)(value)).Trim();

			// Blank input always passes here, whereas PonValidation accepts it only when the
			// constructor flag is set.
			if(String.IsNullOrWhiteSpace(s))
			{
				return ValidationResult.ValidResult;
			}
			// Accepts only the full form, such as "123-4567-8-123456".
			if(Regex.IsMatch(s, @"^\d{3}-\d{4}-\d-\d{6}$"))
			{
				return ValidationResult.ValidResult;
			}
			return new ValidationResult(false, "Not a valid serial number");
		}
	}

	public class RegexValidation : ValidationRule
	{
		public string pattern
		{
			get;
			set;
		}
		public bool allowEmpty
		{
			get;
			set;
		}

		public RegexValidation()
		{
			// Blank input passes unless allowEmpty is turned off.
			allowEmpty=true;
		}

		public override ValidationResult Validate(object value,
												  CultureInfo cultureInfo)
		{
			string s=((string)(value)).Trim();

			if(allowEmpty &&
			   String.IsNullOrWhiteSpace(s))
			{
				return ValidationResult.ValidResult;
			}

			// The pattern is used as given, so without ^ and $ a match anywhere in the trimmed
			// text counts.
			if(Regex.IsMatch(s, pattern))
			{
				return ValidationResult.ValidResult;
			}
			return new ValidationResult(false, "Not a valid input");
		}
	}

	public class GenericValidation : ValidationRule
	{
		private readonly Func<string, bool> validationFunc_;

		public GenericValidation(Func<string, bool> validationFunc)
		{
			this.validationFunc_=validationFunc;
		}

		public override ValidationResult Validate(object value,
												  CultureInfo cultureInfo)
		{
			// The predicate receives the raw, untrimmed string.
			if(validationFunc_.Invoke((string)(value)))
			{
				return ValidationResult.ValidResult;
			}
			return new ValidationResult(false, "Not a valid input");
		}
	}
}
