/*
 * Checks that UrlEncodedFormPostSerializer turns a dictionary of form fields into an object,
 * parsing the text values into int and bool properties, and that CanDeserialize refuses a type
 * that holds a nested class property.
 */
using System.Collections.Generic;
using Xunit;

namespace SimpleRest.Serialization.Tests
{
    public class PostLine
    {
        public string Sku { get; set; }
        public int Qty { get; set; }
        public bool Gift { get; set; }
    }

    public class PostOrder
    {
        public int Id { get; set; }
        public PostLine Line { get; set; }
    }

    public class UrlEncodedFormPostSerializerTests
    {
        [Fact]
        public void DeSerialize_FillsPrimitiveProperties()
        {
            var form = new Dictionary<string, string> { { "Sku", "A1" }, { "Qty", "5" }, { "Gift", "True" } };

            var line = new UrlEncodedFormPostSerializer().DeSerialize<PostLine>(form);

            Assert.Equal("A1", line.Sku);
            Assert.Equal(5, line.Qty);
            Assert.True(line.Gift);
        }

        [Fact]
        public void CanDeserialize_RefusesTypeWithComplexProperty()
        {
            var serializer = new UrlEncodedFormPostSerializer();

            Assert.True(serializer.CanDeserialize(typeof(PostLine)));
            // Its int Id matches PostLine's Qty, so the PostLine property is what sets PostOrder
            // apart.
            Assert.False(serializer.CanDeserialize(typeof(PostOrder)));
        }
    }
}
