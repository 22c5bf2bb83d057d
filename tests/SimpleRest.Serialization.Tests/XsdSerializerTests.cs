using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SimpleRest.Serialization.Tests
{
    public enum XsdColor { Red, Green }

    public class XsdEntity
    {
        public XsdColor XsdColor { get; set; }
        public Guid Key { get; set; }
        public char Initial { get; set; }
        public int? Age { get; set; }
        public List<string> Tags { get; set; }
    }

    public class XsdSerializerTests
    {
        [Fact]
        public void Serialize_Formatted_DescribesEachPropertyKind()
        {
            var xsd = new XsdSerializer { IsOutputFormatted = true }.Serialize(typeof(XsdEntity));

            Assert.Contains(Environment.NewLine + "  <xs:", xsd);
            var root = XDocument.Parse(xsd).Root;
            XNamespace xs = "http://www.w3.org/2001/XMLSchema";
            Func<string, string, XElement> named = (kind, name) =>
                root.Elements(xs + kind).Single(e => (string)e.Attribute("name") == name);
            Func<string, XElement> property = name =>
                named("complexType", "XsdEntity").Descendants(xs + "element").Single(e => (string)e.Attribute("name") == name);

            Assert.Equal("XsdEntity", (string)named("element", "XsdEntity").Attribute("type"));
            Assert.Equal(new[] { "Red", "Green" },
                named("simpleType", "XsdColor").Descendants(xs + "enumeration").Select(e => (string)e.Attribute("value")));
            Assert.Equal("XsdColor", (string)property("XsdColor").Attribute("type"));
            Assert.Single(named("simpleType", "guid").Descendants(xs + "pattern"));
            Assert.Equal("guid", (string)property("Key").Attribute("type"));
            Assert.Equal("1", (string)named("simpleType", "char").Descendants(xs + "length").Single().Attribute("value"));
            Assert.Equal("char", (string)property("Initial").Attribute("type"));
            Assert.Equal("xs:integer", (string)property("Age").Attribute("type"));
            Assert.Equal("true", (string)property("Age").Attribute("nillable"));
            var item = named("complexType", "ArrayOfString").Descendants(xs + "element").Single();
            Assert.Equal("xs:string", (string)item.Attribute("type"));
            Assert.Equal("unbounded", (string)item.Attribute("maxOccurs"));
            Assert.Equal("ArrayOfString", (string)property("Tags").Attribute("type"));
        }
    }
}
