/*
 * Feeds each serialization data-annotation rule one passing value and one failing value. The digit
 * rules depend on how a value is formatted, so each test sets the current culture and restores it
 * in finally.
 */
using System.Globalization;
using SimpleRest.Serialization.Attributes.Annotations;
using Xunit;

namespace SimpleRest.Serialization.Tests
{
    public class AnnotationsTests
    {
        [Fact]
        public void DigitAttribute_CountsOnlyDigits_WhateverSignSeparatorOrExponent()
        {
            var saved = CultureInfo.CurrentCulture;
            // German formatting uses ',' as the decimal separator, which checks that the digit
            // count does not depend on '.'.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // -12.5 has the digits 1, 2 and 5, three in all, so neither the sign nor the
                // separator is counted.
                Assert.True(new DigitAttribute(3).IsValid(-12.5m));
                // 1E+20 is a 1 followed by twenty zeros, 21 digits, even though the double formats
                // with an exponent.
                Assert.True(new DigitAttribute(21).IsValid(1E+20));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void Rules_AcceptPassingValues_AndRejectFailingValues()
        {
            // The digit rules read value.ToString() and look for '.', so pin the culture.
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.True(new DigitAttribute(3).IsValid(12.5m));
                // 1234 has four digits, one more than allowed.
                Assert.False(new DigitAttribute(3).IsValid(1234));

                var ignoreCase = new EnumerationAttribute("Red", "Green");
                // Without IsCaseSensitive, values match ignoring case.
                Assert.True(ignoreCase.IsValid("green"));
                Assert.False(ignoreCase.IsValid("Blue"));
                var caseSensitive = new EnumerationAttribute("Red", "Green") { IsCaseSensitive = true };
                Assert.True(caseSensitive.IsValid("Green"));
                Assert.False(caseSensitive.IsValid("green"));

                Assert.True(new FractionDigitsAttribute(2).IsValid(3.25m));
                // 3.256 has three fraction digits, over the limit of 2.
                Assert.False(new FractionDigitsAttribute(2).IsValid(3.256m));

                Assert.True(new LengthAttribute(2, 4).IsValid("abcd"));
                // The length bounds are inclusive: 4 characters pass and 5 fail.
                Assert.False(new LengthAttribute(2, 4).IsValid("abcde"));

                Assert.True(new PatternAttribute("[A-Z][0-9]").IsValid("A1"));
                // The pattern must match the whole string, so "A12" fails.
                Assert.False(new PatternAttribute("[A-Z][0-9]").IsValid("A12"));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
