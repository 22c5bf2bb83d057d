/*
 * Marks a property that must match a regular expression; all checking comes from
 * RegularExpressionAttribute.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DortaVel.SimpleRest.Serialization.Attributes.Annotations
{
	[AttributeUsage(AttributeTargets.Property)]
	public class PatternAttribute : RegularExpressionAttribute
	{
		public PatternAttribute(string pattern) : base(pattern)
		{
		}
	}
}
