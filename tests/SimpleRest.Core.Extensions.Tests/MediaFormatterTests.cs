/*
 * Checks the media type formatters: the XML and JSON ones write compact text and indent with two
 * spaces when IsMediaFormatted is set, they read their own output back, and they return null for
 * an empty stream. The form formatter only reads bodies, and the data contract formatter
 * round-trips. Item is the data contract that the other test files of this assembly also return
 * from their stub services. The assembly-level attribute runs tests one at a time, as tests here
 * change static state such as the route table and RouteUtility.IsNativeRouteRegistrationEnabled.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SimpleRest.Core.Extensions.Exceptions;
using SimpleRest.Core.Extensions.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleRest.Core.Extensions.Tests
{
    [DataContract]
    public class Item
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public int Count { get; set; }
    }

    public class MediaFormatterTests
    {
        /// <summary>
        /// Rewinds before reading and leaves the stream at its end, so tests set Position back to 0
        /// before deserializing; the reader is not disposed, which leaves the stream open for that.
        /// </summary>
        private static string Text(Stream s)
        {
            s.Position = 0;
            return new StreamReader(s, Encoding.UTF8).ReadToEnd();
        }

        [Fact]
        public void Xml_RoundTrips_AndIndentsWhenFormatted()
        {
            var formatter = new XmlMediaTypeFormatter();
            Assert.Equal(new[] { "application/xml", "text/xml" }, formatter.SupportedMediaTypes);

            // Without formatting the XML has no declaration or namespaces, and < in a value is
            // escaped as &lt;.
            var flat = Text(formatter.Serialize(new Item { Name = "a<b", Count = 3 }));
            Assert.Equal("<Item><Name>a&lt;b</Name><Count>3</Count></Item>", flat);

            formatter.IsMediaFormatted = true;
            var stream = formatter.Serialize(new Item { Name = "x", Count = 1 });
            // Removing \r makes the indentation check independent of the line ending the writer
            // uses.
            Assert.Contains("\n  <Name>x</Name>", Text(stream).Replace("\r", ""));
            stream.Position = 0;
            var back = (Item)formatter.DeSerialize(stream, typeof(Item));
            Assert.Equal("x", back.Name);
            Assert.Equal(1, back.Count);
            // An empty body gives null rather than an exception.
            Assert.Null(formatter.DeSerialize(new MemoryStream(), typeof(Item)));
        }

        [Fact]
        public void Json_RoundTrips_AndIndentsWhenFormatted()
        {
            var formatter = new JsonMediaTypeFormatter();
            Assert.Equal(new[] { "application/json", "application/x-javascript", "text/javascript", "text/json", "text/x-javascript", "text/x-json" },
                formatter.SupportedMediaTypes);

            // The quote inside the value is escaped as \" in the compact JSON.
            Assert.Equal("{\"Name\":\"a\\\"b\",\"Count\":3}", Text(formatter.Serialize(new Item { Name = "a\"b", Count = 3 })));

            formatter.IsMediaFormatted = true;
            var stream = formatter.Serialize(new Item { Name = "x", Count = 1 });
            Assert.Contains("\n  \"Name\": \"x\"", Text(stream).Replace("\r", ""));
            stream.Position = 0;
            var back = (Item)formatter.DeSerialize(stream, typeof(Item));
            Assert.Equal("x", back.Name);
            Assert.Equal(1, back.Count);
            Assert.Null(formatter.DeSerialize(new MemoryStream(), typeof(Item)));
        }

        [Fact]
        public void FormUrlEncoding_ReadsBodiesOnly_AndRefusesToWriteWith415()
        {
            var formatter = new FormUrlEncodingMediaTypeFormatter();
            Assert.Equal(new[] { "application/x-www-form-urlencoded" }, formatter.SupportedMediaTypes);

            // %20 and %26 decode to a space and &, and only the literal & separates fields, so
            // Name is "a b&c".
            var body = new MemoryStream(Encoding.UTF8.GetBytes("Name=a%20b%26c&Count=3"));
            var item = (Item)formatter.DeSerialize(body, typeof(Item));
            Assert.Equal("a b&c", item.Name);
            Assert.Equal(3, item.Count);
            // A repeated field, as a checkbox group sends, keeps every value.
            item = (Item)formatter.DeSerialize(new MemoryStream(Encoding.UTF8.GetBytes("Name=a&Name=b")), typeof(Item));
            // The two values of the repeated field arrive joined by a comma.
            Assert.Equal("a,b", item.Name);

            Assert.True(formatter.CanDeserialize(typeof(Item)));
            // The formatter can read Item but not write it; Serialize throws a 415 exception whose
            // message mentions Accept.
            Assert.False(formatter.CanSerialize(typeof(Item)));
            var error = Assert.Throws<MediaTypeNotSupportedException>(() => formatter.Serialize(item));
            Assert.Equal(System.Net.HttpStatusCode.UnsupportedMediaType, error.StatusCode);
            Assert.Contains("Accept", error.Message);
        }

        [Fact]
        public void XmlDataContract_RoundTripsAfterRewind()
        {
            var formatter = new XmlDataContractMediaTypeFormatter();
            Assert.Equal(new[] { "application/xml", "text/xml" }, formatter.SupportedMediaTypes);

            var stream = formatter.Serialize(new Item { Name = "x", Count = 1 });
            // The data contract serializer puts Item in a namespace built from its CLR namespace,
            // unlike the plain XML formatter's output above.
            Assert.Contains("xmlns=\"http://schemas.datacontract.org/2004/07/SimpleRest.Core.Extensions.Tests\"", Text(stream));
            stream.Position = 0;
            var back = (Item)formatter.DeSerialize(stream, typeof(Item));
            Assert.Equal("x", back.Name);
            Assert.Equal(1, back.Count);
        }
    }
}
