/*
 * Serializes objects to XML with XmlSerializer and reads them back with a serializer built for the
 * requested type. Output goes through an XmlWriter into a StringWriter and is then encoded as
 * UTF-8 into a new MemoryStream. The output has no XML declaration and no default namespace
 * declarations, and it is indented only when IsMediaFormatted is set. Both capability checks
 * accept every type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

using SimpleRest.Core.Extensions.Documentation;
using SimpleRest.Serialization;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

namespace SimpleRest.Core.Extensions.Media
{
    [GeneralDescription("Xml media type support.")]
    public class XmlMediaTypeFormatter : IMediaTypeFormatter
    {
        /// <summary>
        /// This list is public and mutable, so callers may change its entries; it holds string,
        /// Guid, DateTime, decimal and typeof(object) alongside the numeric types.
        /// </summary>
        public List<Type> PrimitiveTypes = new List<Type>
                                               {
                                                   typeof (short),
                                                   typeof (int),
                                                   typeof (long),
                                                   typeof (double),
                                                   typeof (float),
                                                   typeof (char),
                                                   typeof (Guid),
                                                   typeof (string),
                                                   typeof (byte),
                                                   typeof(ushort), typeof(uint), typeof(ulong), typeof(DateTime),
                                                   typeof(bool),
                                                   typeof(decimal),typeof(object)
                                               };

        /// <summary>
        /// Gets or sets a value indicating whether the serializer should produce indented output.
        /// </summary>
        public bool IsMediaFormatted { get; set; }

        public IEnumerable<string> SupportedMediaTypes
        {
            get
            {
                return new List<string>()
                            {
                                "application/xml",
                                "text/xml"
                            };
            }
        }


        public Stream Serialize(object obj)
        {
            MemoryStream memoryStream = new MemoryStream();

            // The serializer is built for the runtime type, so a null obj throws before any output
            // is written.
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());

            XmlSerializerNamespaces emptyNamespace = new XmlSerializerNamespaces();

            XmlWriterSettings writerSettings = new XmlWriterSettings();

            // With no declaration, the UTF-16 encoding that a StringWriter would announce never
            // reaches the UTF-8 bytes.
            writerSettings.OmitXmlDeclaration = true;
            writerSettings.Indent = IsMediaFormatted;
            writerSettings.NewLineHandling = NewLineHandling.None;

            StringWriter sw = new StringWriter();

            XmlWriter writer = XmlWriter.Create(sw, writerSettings);

            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding the
            // xsi and xsd namespace declarations to the root element.
            emptyNamespace.Add(string.Empty, string.Empty);

            xmlSerializer.Serialize(writer, obj, emptyNamespace);

            // The XML text is re-encoded as UTF-8, and the new stream starts at position 0.
            memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(sw.ToString()));

            return memoryStream;
        }

        public object DeSerialize(Stream item, Type type)
        {
            if (item == null || item.Length == 0 || type == null)
            {
                return null;
            }

            // XmlSerializer reads from the stream's current position; nothing here rewinds the
            // stream.
            XmlSerializer xmlSerializer = new XmlSerializer(type);

            return xmlSerializer.Deserialize(item);
        }

        public bool CanSerialize(Type type)
        {
            // Both branches give true, so any type, null included, is accepted.
            return type == null ? true : true;
        }
        public bool CanDeserialize(Type type)
        {
            return type == null ? true : true;
        }
    }
}
