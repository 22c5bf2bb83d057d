using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace DortaVel.SimpleRest.Serialization.Attributes.Annotations
{
	[AttributeUsage(AttributeTargets.Property)]
	public class DigitAttribute : ValidationAttribute
	{
		public readonly int ExactNumberOfDigits;

		public DigitAttribute(int exactNumberOfDigits)
		{
			// Zero is allowed; only negative counts are refused.
			if(exactNumberOfDigits < 0)
				throw new ArgumentException("The exact number of digits specified must be greater than or equal to 0.");
			this.ExactNumberOfDigits = exactNumberOfDigits;
		}

		public override bool IsValid(object value)
		{
			// A null value passes, so an optional property that is not set is valid. Only the
			// listed numeric types are accepted; any other type throws rather than failing
			// validation.
			if(value == null)
				return true;

			if(!ValidTypes.Contains(value.GetType()))
				throw new ArgumentException("The value specified is not a valid type.");

			// Only the digits of the text form are counted, not a sign or the culture's decimal
			// separator, so 12.34 and -12.34 give 4 digits and 100 gives 3. A float or double is
			// written out without an exponent, so 1E+20 gives 21.
			string text = value is float || value is double ? ((IFormattable)value).ToString("0." + new string('#', 340), CultureInfo.InvariantCulture) : value.ToString();
			int digitCount = text.Count(char.IsDigit);

			return digitCount == this.ExactNumberOfDigits;
		}

		static List<Type> ValidTypes = new List<Type>() {
			typeof(Int16),
			typeof(Int32),
			typeof(Int64),
			typeof(UInt16),
			typeof(UInt32),
			typeof(UInt64),
			typeof(Single),
			typeof(Double),
			typeof(Decimal)
		};
	}
}
