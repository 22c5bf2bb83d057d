using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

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
			// Only the listed numeric types are accepted; any other type throws rather than
			// failing validation.
			if(!ValidTypes.Contains(value.GetType()))
				throw new ArgumentException("The value specified is not a valid type.");

			// Every character of the text form except the decimal point is counted, so 12.34 gives
			// 4 digits and 100 gives 3.
			int foundNum = value.ToString().Replace(".", "").Length;

			return foundNum == this.ExactNumberOfDigits;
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
