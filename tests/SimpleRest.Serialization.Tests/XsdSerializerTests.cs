/*
 * Checks the XML Schema text that XsdSerializer writes for a type, and the ToString output of the
 * Xsd building blocks. Compile loads the text into an XmlSchemaSet and compiles it, so a test
 * first proves the schema is valid and can then inspect the compiled global types and elements.
 * The formatted test instead parses the text with LINQ to XML and looks up top-level definitions
 * by kind and name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using SimpleRest.Serialization.Xsd;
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

    public class XsdOrder
    {
        public bool Paid { get; set; }
        public XsdColor Shade { get; set; }
        public XsdColor? Tint { get; set; }
        public List<XsdColor> Colors { get; set; }
    }

    public class XsdSerializerTests
    {
        /// <summary>
        /// The null target namespace is taken from the schema itself, and an invalid schema throws
        /// here, which fails the test.
        /// </summary>
        private static XmlSchemaSet Compile(string xsd)
        {
            var set = new XmlSchemaSet();
            set.Add(null, XmlReader.Create(new StringReader(xsd)));
            set.Compile();
            return set;
        }

        [Fact]
        public void Serialize_BoolAndEnums_GiveASchemaThatCompiles()
        {
            var set = Compile(new XsdSerializer().Serialize(typeof(XsdOrder)));

            // A List<XsdColor> property yields a global complex type named ArrayOf plus the item
            // type name, whose sequence holds one element typed by the enum's simple type.
            var colors = (XmlSchemaComplexType)set.GlobalTypes[new XmlQualifiedName("ArrayOfXsdColor")];
            var item = (XmlSchemaElement)((XmlSchemaSequence)colors.Particle).Items[0];
            Assert.Equal("XsdColor", item.SchemaTypeName.Name);
        }

        [Fact]
        public void XsdObjects_ToString_WriteSchemaText()
        {
            var complexType = new ComplexType { Elements = new[] { new Element { Name = "Sku", Type = "xs:string", MaximumOccurances = 1 } } };
            var root = new RootElement { Name = "Order", Elements = new[] { new ChildElement { Name = "Paid", Type = typeof(bool) } } };
            // Both ToString results are placed in a hand-written schema, the complex type inside a
            // global Line element, so each must be a valid schema fragment.
            var schema = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Line\">" + complexType + "</xs:element>" + root + "</xs:schema>";

            var set = Compile(schema);

            var sku = (XmlSchemaElement)((XmlSchemaSequence)((XmlSchemaComplexType)((XmlSchemaElement)set.GlobalElements[new XmlQualifiedName("Line")]).SchemaType).Particle).Items[0];
            Assert.Equal("string", sku.SchemaTypeName.Name);
        }

        [Fact]
        public void Serialize_Formatted_DescribesEachPropertyKind()
        {
            var xsd = new XsdSerializer { IsOutputFormatted = true }.Serialize(typeof(XsdEntity));

            // Formatted output indents top-level children two spaces after a newline.
            Assert.Contains(Environment.NewLine + "  <xs:", xsd);
            var root = XDocument.Parse(xsd).Root;
            XNamespace xs = "http://www.w3.org/2001/XMLSchema";
            // Finds a top-level schema child by its element kind and name attribute.
            Func<string, string, XElement> named = (kind, name) =>
                root.Elements(xs + kind).Single(e => (string)e.Attribute("name") == name);
            // Finds an element declared anywhere inside the XsdEntity complex type.
            Func<string, XElement> property = name =>
                named("complexType", "XsdEntity").Descendants(xs + "element").Single(e => (string)e.Attribute("name") == name);

            Assert.Equal("XsdEntity", (string)named("element", "XsdEntity").Attribute("type"));
            Assert.Equal(new[] { "Red", "Green" },
                named("simpleType", "XsdColor").Descendants(xs + "enumeration").Select(e => (string)e.Attribute("value")));
            Assert.Equal("XsdColor", (string)property("XsdColor").Attribute("type"));
            // Guid and char get their own named simple types, one restricted by a pattern and the
            // other to a length of 1.
            Assert.Single(named("simpleType", "guid").Descendants(xs + "pattern"));
            Assert.Equal("guid", (string)property("Key").Attribute("type"));
            Assert.Equal("1", (string)named("simpleType", "char").Descendants(xs + "length").Single().Attribute("value"));
            Assert.Equal("char", (string)property("Initial").Attribute("type"));
            // A nullable int maps to xs:integer with nillable set, not to a separate type.
            Assert.Equal("xs:integer", (string)property("Age").Attribute("type"));
            Assert.Equal("true", (string)property("Age").Attribute("nillable"));
            var item = named("complexType", "ArrayOfString").Descendants(xs + "element").Single();
            Assert.Equal("xs:string", (string)item.Attribute("type"));
            Assert.Equal("unbounded", (string)item.Attribute("maxOccurs"));
            Assert.Equal("ArrayOfString", (string)property("Tags").Attribute("type"));
        }
    }
}
