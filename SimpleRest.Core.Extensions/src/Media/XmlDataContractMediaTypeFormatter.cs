/*
 * Serializes objects to XML and back with DataContractSerializer, creating a serializer on each
 * call: for the object's runtime type on output and for the requested type on input. It advertises
 * the two XML media types, and both capability checks accept every type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using Newtonsoft.Json;

using SimpleRest.Core.Extensions.Documentation;
using SimpleRest.Serialization;

namespace SimpleRest.Core.Extensions.Media
{
    public class XmlDataContractMediaTypeFormatter : IMediaTypeFormatter
    {
        public IEnumerable<string> SupportedMediaTypes
        {
            get
            {
                // A new list is built on each read.
                return new List<string>()
                            {
                                "application/xml",
                                "text/xml"
                            };
            }
        }


        /// <summary>
        /// Serializing null throws here, because obj.GetType() is called first. The returned stream
        /// is left positioned after the written XML; readers such as the handlers' ReadToEnd seek
        /// back to 0 before reading.
        /// </summary>
        public Stream Serialize(object obj)
        {
            MemoryStream memoryStream = new MemoryStream();

            DataContractSerializer xmlSerializer = new DataContractSerializer(obj.GetType());

            xmlSerializer.WriteObject(memoryStream, obj);

            return memoryStream;
        }

        public object DeSerialize(Stream item, Type type)
        {
            // Null or empty input, or a null type, gives null. Otherwise ReadObject reads from the
            // stream's current position, which is not rewound here.
            if (item == null || item.Length == 0 || type == null)
            {
                return null;
            }

            DataContractSerializer xmlSerializer = new DataContractSerializer(type);

            return xmlSerializer.ReadObject(item);
        }

        /// <summary>
        /// Reads from position 0 into a buffer sized by stream.Length, doubling the buffer whenever
        /// a probed extra byte shows more data. It then trims the buffer to the bytes read and
        /// restores a seekable stream's position in the finally block.
        /// </summary>
        private static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[stream.Length];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            System.Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            System.Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    System.Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        public bool CanSerialize(Type type)
        {
            // Always true, whatever the type.
            return type == null ? true : true;
        }

        public bool CanDeserialize(Type type)
        {
            return type == null ? true : true;
        }
    }
}
