using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DortaVel.SimpleRest.Serialization.Attributes.Annotations
{
	[AttributeUsage(AttributeTargets.Property)]
	public class EnumerationAttribute : ValidationAttribute
	{
		public readonly IEnumerable<string> ValidValues;
		public bool IsCaseSensitive { get; set; }

		/// <summary>
		/// Null entries are refused here, so every allowed value is a real string.
		/// </summary>
		public EnumerationAttribute(params string[] validValues)
		{
			if(validValues == null)
				throw new ArgumentException("An EnumerationAttribute must have at least one valid value.");

			foreach(string valid in validValues)
			{
				if(valid == null)
					throw new ArgumentException("A null value is not acceptable as a valid value for EnumerationAttribute.");
			}

			this.ValidValues = validValues;
		}

		public override bool IsValid(object value)
		{
			// A null value passes, so an optional property that is not set is valid. Only strings
			// are checked; other types throw instead of failing validation.
			if(value == null)
				return true;

			if(!(value is string))
				throw new ArgumentException("Invalid type specified for EnumerationAttribute.");

			foreach(string valid in this.ValidValues)
			{
				// IsCaseSensitive defaults to false, so by default "Red" matches "red".
				if(string.Compare(valid, value.ToString(), !IsCaseSensitive) == 0)
					return true;
			}

			return false;
		}
	}
}
