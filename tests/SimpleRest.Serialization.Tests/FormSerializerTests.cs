/*
 * Checks that FormSerializer flattens an object into name=value pairs joined by ampersands,
 * writing a nested object's properties and each list item as top-level pairs, and that the generic
 * overload writes a default instance of the type.
 */
using System.Collections.Generic;
using Xunit;

namespace SimpleRest.Serialization.Tests
{
    public class FormLine
    {
        public string Sku { get; set; }
        public int Qty { get; set; }
    }

    public class FormOrder
    {
        public FormLine Line { get; set; }
        public List<string> Tags { get; set; }
        public string Note { get; set; }
    }

    public class FormSerializerTests
    {
        [Fact]
        public void Serialize_GivesNameValuePairsJoinedByAmpersand()
        {
            Assert.Equal("Sku=A1&Qty=2", new FormSerializer().Serialize(new FormLine { Sku = "A1", Qty = 2 }));
        }

        [Fact]
        public void Serialize_NestedObjectAndList_KeepEverySeparator()
        {
            var order = new FormOrder { Line = new FormLine { Sku = "A1", Qty = 2 }, Tags = new List<string> { "x", "y" }, Note = "n" };

            // The nested Line adds no prefix, and each Tags item gets its own Tags= pair.
            Assert.Equal("Sku=A1&Qty=2&Tags=x&Tags=y&Note=n", new FormSerializer().Serialize(order));
        }

        [Fact]
        public void SerializeOfT_WritesThePropertiesOfT()
        {
            // No instance is passed, and the expected text shows a null string written as empty
            // and an int as 0.
            Assert.Equal("Sku=&Qty=0", new FormSerializer().Serialize<FormLine>());
        }
    }
}
