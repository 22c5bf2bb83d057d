using Xunit;

namespace SimpleRest.Serialization.Tests
{
    public class FormLine
    {
        public string Sku { get; set; }
        public int Qty { get; set; }
    }

    public class FormSerializerTests
    {
        [Fact]
        public void Serialize_GivesNameValuePairsJoinedByAmpersand()
        {
            Assert.Equal("Sku=A1&Qty=2", new FormSerializer().Serialize(new FormLine { Sku = "A1", Qty = 2 }));
        }
    }
}
