/*
 * Round-trips objects through XmlSerializer and inspects the XML with LINQ to XML. Properties
 * marked XmlElement(IsXmlAttribute = true) become attributes on the root, under the Name given
 * where one is set. The root element takes the class name, and list items become child elements
 * named after their item type. A nullable property left unset reads back as null. The tests also
 * show DeSerialize reading past an XML declaration, and an ampersand in a value surviving the
 * round trip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SimpleRest.Serialization.Attributes;
using Xunit;

namespace SimpleRest.Serialization.Tests
{
    public class XmlLine
    {
        public string Sku { get; set; }
        public int Qty { get; set; }
    }

    public class XmlOrder
    {
        [XmlElement(IsXmlAttribute = true)]
        public int Id { get; set; }
        public string Customer { get; set; }
        public List<XmlLine> Lines { get; set; }
    }

    public class XmlTagged
    {
        [XmlElement(Name = "Buyer", IsXmlAttribute = true)]
        public string Customer { get; set; }
        [XmlElement(IsXmlAttribute = true)]
        public System.DayOfWeek Day { get; set; }
        public int? Rank { get; set; }
        public int? Level { get; set; }
        public List<string> Tags { get; set; }
        public List<int> Sizes { get; set; }
    }

    public class XmlSerializerTests
    {
        [Fact]
        public void DeSerialize_ReadsNullsCustomNamesAndPrimitiveLists_AfterDeclaration()
        {
            var serializer = new XmlSerializer();
            var xml = serializer.Serialize(new XmlTagged
            {
                Customer = "Ann", Day = System.DayOfWeek.Friday, Level = 2,
                Tags = new List<string> { "a", "b" }, Sizes = new List<int> { 4 }
            });

            // A declaration is prepended so that DeSerialize is shown reading past it to the root
            // element.
            var back = serializer.DeSerialize<XmlTagged>("<?xml version=\"1.0\"?>\n" + xml);
            Assert.Equal("Ann", back.Customer);
            Assert.Equal(System.DayOfWeek.Friday, back.Day);
            // Rank was never set, so it reads back as null, while Level keeps 2.
            Assert.Null(back.Rank);
            Assert.Equal(2, back.Level);
            Assert.Equal(new[] { "a", "b" }, back.Tags);
            Assert.Equal(new[] { 4 }, back.Sizes);
            // An int array gets one element per item, named after the item type, here Int32.
            Assert.Contains("<Int32>5</Int32>", serializer.Serialize(new[] { 5 }));
        }

        [Fact]
        public void Serialize_ThenDeSerialize_GivesValuesBack()
        {
            var serializer = new XmlSerializer();
            var order = new XmlOrder
            {
                Id = 7,
                Customer = "Ann & Bob",
                Lines = new List<XmlLine> { new XmlLine { Sku = "A1", Qty = 2 }, new XmlLine { Sku = "B2", Qty = 3 } }
            };

            var xml = serializer.Serialize(order);
            var root = XDocument.Parse(xml).Root;
            Assert.Equal("XmlOrder", root.Name.LocalName);
            Assert.Equal("7", (string)root.Attribute("Id"));
            // Id is written only as an attribute, not also as a child element.
            Assert.Null(root.Element("Id"));
            // Each list item is wrapped in an element named after its class, inside the Lines
            // element.
            Assert.Equal(2, root.Element("Lines").Elements("XmlLine").Count());

            var back = serializer.DeSerialize<XmlOrder>(xml);
            Assert.Equal("Ann & Bob", back.Customer);
            Assert.Equal(2, back.Lines.Count);
            Assert.Equal("B2", back.Lines[1].Sku);
            Assert.Equal(3, back.Lines[1].Qty);
            Assert.Equal(7, back.Id);
        }
    }
}
