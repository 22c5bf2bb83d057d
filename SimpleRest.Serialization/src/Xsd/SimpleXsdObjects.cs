/*
 * Model classes whose ToString methods build XSD markup as strings. ComplexType wraps the output
 * of each Element's ToString in complexType and sequence tags, one element per line. RootElement
 * instead writes a named global element around an inline complexType. For each ChildElement, it
 * turns the CLR Type into a nillable flag and a schema type name through
 * XsdSerializer.XsdTypeMapping and XsdSerializer.GetTypeName. Each class carries its own namespace
 * prefix, which its constructor sets to "xs", and instances share no state.
 */
namespace SimpleRest.Serialization.Xsd
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Holds a complex type's element list. ToString writes the complexType and sequence tags
    /// around each element on its own line.
    /// </summary>
    public class ComplexType 
    {
        public ComplexType()
        {
            // The prefix goes on every tag ToString writes, so setting it to "xsd" gives
            // <xsd:complexType> and <xsd:sequence>.
            this.DefaultXmlNamespace = "xs";
        }

        public string Name
        {
            get;
            set;
        }

        public IEnumerable<Element> Elements
        {
            get;
            set;
        }

        public string DefaultXmlNamespace
        {
            get;
            set;
        }

        public bool IsElement
        {
            get;
            set;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append("<").Append(this.DefaultXmlNamespace).Append(":complexType>\n");
            builder.Append("<").Append(this.DefaultXmlNamespace).Append(":sequence>\n");

            if (Elements != null)
            {
                // Each entry is rendered by Element.ToString, which throws on missing fields, so
                // one invalid element makes this whole call throw and nothing is returned.
                foreach (var element in Elements)
                {
                    builder.Append(element.ToString() + "\n");
                }
            }

            builder.Append("</").Append(this.DefaultXmlNamespace).Append(":sequence>\n");
            builder.Append("</").Append(this.DefaultXmlNamespace).Append(":complexType>\n");

            return builder.ToString();
        }
    }

    public class Element
    {
        public Element()
        {
            this.DefaultXmlNamespace = "xs";
        }

        public string DefaultXmlNamespace
        {
            get;
            set;
        }

        /// <summary>
        /// Both occurrence counts default to 0, so a new Element writes minOccurs="0"
        /// maxOccurs="0", and setting only MinimumOccurances to 1 makes ToString throw.
        /// </summary>
        public uint MinimumOccurances
        {
            get;
            set;
        }

        public uint MaximumOccurances
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public bool IsNullable
        {
            get;
            set;
        }

        /// <summary>
        /// Throws unless Name, DefaultXmlNamespace and Type are non-empty and MinimumOccurances
        /// does not exceed MaximumOccurances.
        /// </summary>
        public override string ToString()
        {
            // The checks run in this order, so when several fields are missing only the first one,
            // Name, is reported.
            if (string.IsNullOrEmpty(Name))
            {
                throw new Exception("Name cannot be null.");
            }

            if (string.IsNullOrEmpty(DefaultXmlNamespace))
            {
                throw new Exception("Default XML namespace cannot be null.");
            }

            if (string.IsNullOrEmpty(Type))
            {
                throw new Exception("Type cannot be null.");
            }
         
            // Equal counts pass, so 2 and 2 is accepted while 3 and 2 throws.
            if (MinimumOccurances > MaximumOccurances)
            {
                throw new Exception("The minimum occurances must be less than the maximum occurances.");
            }

            var builder = new StringBuilder();
            builder.Append("<").Append(DefaultXmlNamespace).Append(":element");
            builder.Append(" minOccurs=\"").Append(MinimumOccurances.ToString()).Append("\"");
            builder.Append(" maxOccurs=\"").Append(MaximumOccurances.ToString()).Append("\"");
            
            // When false, the nillable attribute is left out rather than written as false.
            if (IsNullable)
            {
                builder.Append(" nillable=\"true\"");
            }
            
            // Type is written exactly as given with no prefix added, and the element gets a
            // separate closing tag on the next line, for example <xs:element minOccurs="0"
            // maxOccurs="1" name="Id" type="xs:int"> followed by </xs:element>.
            builder.Append(" name=\"").Append(Name).Append("\" type=\"").Append(Type).Append("\">\n");
            builder.Append("</").Append(DefaultXmlNamespace).Append(":element>");

            return builder.ToString();
        }
    }

    public class RootElement
    {
        public RootElement()
        {
            XmlNamespace = "xs";
        }

        public string XmlNamespace
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public bool IsComplexType
        {
            get;
            set;
        }

        public IEnumerable<ChildElement> Elements
        {
            get;
            set;
        }

        /// <summary>
        /// Name is required. Null entries in Elements are skipped, and each non-null entry must
        /// have both Type and Name set.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
            {
                throw new NullReferenceException("Name cannot be null.");
            }

            var builder = new StringBuilder();

            builder.Append("<").Append(XmlNamespace).Append(":element name=\"").Append(Name).Append("\">\n");
            builder.Append("<").Append(XmlNamespace).Append(":complexType>\n");
            builder.Append("<").Append(XmlNamespace).Append(":sequence>\n");
            
            if (Elements != null)
            {
                foreach (var elem in Elements)
                {
                    if (elem != null)
                    {
                        if (elem.Type == null)
                        {
                            throw new Exception("Element type cannot be null.");
                        }

                        if (string.IsNullOrEmpty(elem.Name))
                        {
                            throw new Exception("Element name must be set.");
                        }

                        // Reference types and Nullable<T> are written as nillable, but plain value
                        // types are not. So int gives "false", while int? and string give "true".
                        // Built-in schema types take the namespace prefix.
                        var isNullable = (elem.Type.IsValueType && Nullable.GetUnderlyingType(elem.Type) == null) ? false : true;
                        // The prefix is decided from the unwrapped type and the name comes from
                        // GetTypeName, which also unwraps. So int? gives "xs:integer", while an
                        // unmapped class such as Order gives "Order" and Guid gives "Guid", both
                        // without a prefix.
                        var typeName = (XsdSerializer.XsdTypeMapping.ContainsKey(Nullable.GetUnderlyingType(elem.Type) ?? elem.Type) ? XmlNamespace + ":" : "") + XsdSerializer.GetTypeName(elem.Type);
                        // Child elements are self-closing, always carry an explicit nillable value
                        // and have no maxOccurs attribute.
                        builder.Append("<").Append(XmlNamespace).Append(":element minOccurs=\"").Append(elem.MinimumOccurrences.ToString()).Append("\" name=\"").Append(elem.Name).Append("\" nillable=\"").Append(isNullable ? "true" : "false").Append("\" type=\"").Append(typeName).Append("\"/>\n");
                    }
                }
            }

            builder.Append("</").Append(XmlNamespace).Append(":sequence>\n");
            builder.Append("</").Append(XmlNamespace).Append(":complexType>\n");
            builder.Append("</").Append(XmlNamespace).Append(":element>\n");

            return builder.ToString();
        }
    }

    /// <summary>
    /// Describes one child element of a RootElement. MinimumOccurrences is written as minOccurs.
    /// </summary>
    public class ChildElement
    {
        /// <summary>
        /// Defaults to 0, so a child is written as optional unless this is raised.
        /// </summary>
        public uint MinimumOccurrences
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// The CLR type of the child value, from which RootElement.ToString derives both the
        /// nillable flag and the schema type name. ToString throws when it is null.
        /// </summary>
        public Type Type
        {
            get;
            set;
        }

        public ChildElement()
        {
        }
    }
}
