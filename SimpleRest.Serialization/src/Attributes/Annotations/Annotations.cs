/*
 * Defines validation attributes for properties, built on the DataAnnotations ValidationAttribute,
 * RegularExpressionAttribute and RangeAttribute bases. The checks look at a value's text form,
 * testing its digit count, allowed strings, fraction length or length range. Each IsValid first
 * handles null and unsupported types. Digit and Enumeration accept null, FractionDigits throws on
 * it and Length rejects it. A value whose type is outside an attribute's list throws an
 * ArgumentException instead of returning false. Pattern and Range keep their base classes' checks,
 * and Range also stores an inclusive flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

namespace SimpleRest.Serialization.Attributes.Annotations
{
    /// <summary>
    /// Validates that a numeric property's text form has exactly the given number of digits; for
    /// example, 12.5 and -12.5 both have 3 digits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DigitAttribute : ValidationAttribute
    {
        /// <summary>
        /// The number of digits required, counting integer and fraction digits together but not the
        /// sign. The constructor requires zero or more.
        /// </summary>
        public readonly int ExactNumberOfDigits;
        public DigitAttribute(int exactNumberOfDigits)
        {
            if (exactNumberOfDigits < 0)
            {
                throw new ArgumentException("The exact number of digits specified must be greater than or equal to 0.");
            }

            this.ExactNumberOfDigits = exactNumberOfDigits;
        }

        public override bool IsValid(object value)
        {
            // A null value passes, so an optional property that is not set is valid; a type outside
            // the list throws instead of returning false.
            if (value == null)
            {
                return true;
            }

            // The runtime type must match a listed type exactly, so a boxed byte or an enum value
            // throws even though it is numeric.
            if (!DigitAttribute.ValidTypes.Contains(value.GetType()))
            {
                throw new ArgumentException("The value specified is not a valid type.");
            }

            // Only digits are counted, not a sign or the culture's decimal separator. A float or
            // double is written out without an exponent, so 1E+20 has 21 digits.
            var text = value is float || value is double ? ((IFormattable)value).ToString("0." + new string('#', 340), CultureInfo.InvariantCulture) : value.ToString();
            // For an int -1234 the text is "-1234", which has four digit characters, so the value
            // passes only when ExactNumberOfDigits is 4.
            return text.Count(char.IsDigit) == this.ExactNumberOfDigits;
        }

        /// <summary>
        /// The exact runtime types the digit count accepts; byte, sbyte and enum types are not
        /// among them.
        /// </summary>
        private static List<Type> ValidTypes = new List<Type>()
        {
            typeof(short), 
            typeof(int), 
            typeof(long), 
            typeof(ushort), 
            typeof(uint), 
            typeof(ulong),
            typeof(float),
            typeof(double),
            typeof(decimal)
        };
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EnumerationAttribute : ValidationAttribute
    {
        /// <summary>
        /// The allowed strings, kept as the array passed in. The constructor rejects a null array
        /// or a null item but allows an empty array, and with an empty array every non-null string
        /// fails.
        /// </summary>
        public readonly IEnumerable<string> ValidValues;
        /// <summary>
        /// False by default, which makes the comparison below ignore case.
        /// </summary>
        public bool IsCaseSensitive { get; set; }

        public EnumerationAttribute(params string[] validValues)
        {
            if (validValues == null)
            {
                throw new ArgumentException("An EnumerationAttribute must have at least one valid value.");
            }

            foreach (var item in validValues)
            {
                if (item == null)
                {
                    throw new ArgumentException("A null value is not acceptable as a valid value for EnumerationAttribute.");
                }
            }

            this.ValidValues = validValues;
        }

        public override bool IsValid(object value)
        {
            // A null value passes, so an optional property that is not set is valid; non-string
            // values throw rather than returning false.
            if (value == null)
            {
                return true;
            }

            if (!(value is string)) 
            {
                throw new ArgumentException("Invalid type specified for EnumerationAttribute.");
            }

            foreach (var valueItem in this.ValidValues)
            {
                // String.Compare with ignoreCase set uses the current culture, so "ABC" matches an
                // allowed "abc" unless IsCaseSensitive is true. The first match returns true.
                if (String.Compare(valueItem, value.ToString(), !this.IsCaseSensitive) == 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FractionDigitsAttribute : ValidationAttribute
    {
        /// <summary>
        /// The most digits allowed after the decimal point. The constructor accepts any int.
        /// </summary>
        public readonly int MaximumDigigs;

        public FractionDigitsAttribute(int maxDigits)
        {
            MaximumDigigs = maxDigits;
        }

        public override bool IsValid(object value)
        {
            if(value == null)
            {
                throw new ArgumentNullException("Null is not a valid value.");
            }

            if (!FractionDigitsAttribute.ValidTypes.Contains(value.GetType()))
            {
                throw new ArgumentException("The value specified is not of the correct type to determine decimal digits.");
            }

            // The invariant culture writes '.' as the decimal separator whatever the server's
            // culture.
            string s = string.Format(CultureInfo.InvariantCulture, "{0}", value);

            // Splitting on '.' gives the integer and fraction parts. For example, 12.345 gives
            // "12" and "345", so it passes only when MaximumDigigs is 3 or more. A whole number
            // like 12 has no second part and passes for any MaximumDigigs.
            var parts = s.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var fraction = parts.Length > 1 ? parts[1] : null;

            if (fraction == null && this.MaximumDigigs == 0)
            {
                return true;
            }
            else if(fraction != null && fraction.Length > this.MaximumDigigs)
            {
                return false;
            }

            return true;
        }

        private static List<Type> ValidTypes = new List<Type>()
        {
            typeof(decimal), 
            typeof(float), 
            typeof(double)
        };
    }
        
    [AttributeUsage(AttributeTargets.Property)]
    public class LengthAttribute : ValidationAttribute
    {
        /// <summary>
        /// These are inclusive bounds on the length of the value's ToString text. The constructor
        /// requires 0 &lt;= MinimumLength &lt;= MaximumLength, so equal bounds are allowed.
        /// </summary>
        public readonly int MinimumLength;
        public readonly int MaximumLength;

        public LengthAttribute(int minLength, int maxLength)
        {
            if (minLength < 0)
            {
                throw new ArgumentException("The minimum length specified must be greater than or equal to 0.");
            }

            if (maxLength < minLength)
            {
                throw new ArgumentException("The maximum length specified must be greater than the minimum length specified.");
            }

            this.MinimumLength = minLength;
            this.MaximumLength = maxLength;
        }

        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return false;
            }

            // With nullable types counted as primitive, this accepts strings, Guid, DateTime,
            // enums and the numeric types. The call also adds the value's type to the TypeCache.
            if (!TypeCache.IsPrimiviteType(value.GetType(), true))
            {
                throw new ArgumentException("The associated value must be a primitive type.");
            }

            // The length comes from the default ToString, so for a DateTime or a decimal it
            // depends on the current culture. For 1234 the length is 4, which passes
            // LengthAttribute(1, 4).
            int length = value.ToString().Length;

            if(length <= this.MaximumLength && length >= this.MinimumLength)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Keeps the RegularExpressionAttribute check unchanged and only limits the attribute to
    /// properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PatternAttribute : RegularExpressionAttribute
    {
        public PatternAttribute(string pattern)
            : base(pattern)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RangeAttribute : System.ComponentModel.DataAnnotations.RangeAttribute
    {
        /// <summary>
        /// Stored for code that reads the attribute; the inherited range check does not read it.
        /// </summary>
        public readonly bool IsInclusive;

        public RangeAttribute(bool isInclusive, int min, int max) : base(min, max)
        {
            this.IsInclusive = isInclusive;
        }

        public RangeAttribute(bool isInclusive, double min, double max) : base(min, max)
        {
            this.IsInclusive = isInclusive;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WhiteSpaceAttribute : ValidationAttribute
    {
        public readonly WhiteSpaceType WhiteSpaceType;

        public WhiteSpaceAttribute(WhiteSpaceType type)
        {
            this.WhiteSpaceType = type;
        }

        public override bool IsValid(object value)
        {
            throw new NotImplementedException();
        }
    }
}
