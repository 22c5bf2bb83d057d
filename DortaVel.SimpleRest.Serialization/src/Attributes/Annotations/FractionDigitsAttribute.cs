/*
 * Checks that a decimal, float or double has no more than a set number of digits after the decimal
 * point. It writes the value as invariant-culture text and counts what follows the '.'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace DortaVel.SimpleRest.Serialization.Attributes.Annotations
{
	[AttributeUsage(AttributeTargets.Property)]
	public class FractionDigitsAttribute : ValidationAttribute
	{
		public readonly int MaximumDigigs;

		public FractionDigitsAttribute(int maxDigits)
		{
			this.MaximumDigigs = maxDigits;
		}

		public override bool IsValid(object value)
		{
			// Unlike the digit and enumeration checks, which pass a null value, this check throws
			// on null.
			if(value == null)
				throw new ArgumentNullException("Null is not a valid value.");
			
			if(!ValidTypes.Contains(value.GetType()))
				throw new ArgumentException("The value specified is not of the correct type to determine decimal digits.");

			// The text is written in the invariant culture and only '.' splits it, so 3.14159 with
			// a maximum of 2 fails, while 3.1 passes, whatever the server's culture.
			string[] portions = string.Format(CultureInfo.InvariantCulture, "{0}", value).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			// A whole value such as 5m is written as "5" with no '.', so it gives one portion and
			// passes.
			string decimalPortion = portions.Length > 1 ? portions[1] : null;

			if(decimalPortion == null)
				return true;

			if(decimalPortion.Length > this.MaximumDigigs)
				return false;
			return true;
		}

		/// <summary>
		/// Only these three types are accepted; an int, for example, throws instead of passing.
		/// </summary>
		static List<Type> ValidTypes = new List<Type>() {
			typeof(decimal),
			typeof(float),
			typeof(double)
		};
	}
}
