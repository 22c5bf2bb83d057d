/*
 * Converts objects to and from XML with XmlSerializer. Serialize builds a serializer for the
 * object's runtime type and writes into a new MemoryStream. DeSerialize builds a serializer for
 * the requested type and reads from an in-memory copy of the whole input, made by ReadToEnd, which
 * reads a seekable stream from the start and then restores its position.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

using DortaVel.SimpleRest.Core.Routing;

namespace DortaVel.SimpleRest.Core.Extensions.Media
{
    public class XmlMediaTypeFormatter : IMediaTypeFormatter
    {
        public List<Type> PrimitiveTypes = new List<Type> { typeof(Int16), typeof(Int32), typeof(Int64), typeof(double), typeof(float), typeof(char), typeof(Guid), typeof(string), typeof(byte), typeof(UInt16), typeof(UInt32), typeof(UInt64), typeof(DateTime), typeof(bool), typeof(decimal), typeof(object) };

        public IEnumerable<string> SupportedMediaTypes
        {
            get
            {
                return new List<string>(new string[] { "application/xml", "text/xml" });
            }
        }

        public Stream Serialize(object obj)
        {
            // Uses obj.GetType(), so a null obj throws here, and a derived instance is written
            // under its own type rather than a declared base type.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());

            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, obj);

            // Nothing rewinds the stream after writing, so it is returned positioned at its end; a
            // reader must set Position to 0 first.
            return stream;
        }

        public object DeSerialize(System.IO.Stream item, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);

            object deserializedObject = null;
            // Deserializing from the copy leaves the source stream at the caller's position and
            // means XmlSerializer always starts from the first byte.
            using (MemoryStream ms = new MemoryStream(ReadToEnd(item)))
            {
                deserializedObject = serializer.Deserialize(ms);
            }

            return deserializedObject;
        }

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
                // Initial size comes from Length; an empty stream yields an empty array, since the
                // first Read is asked for zero bytes.
                byte[] readBuffer = new byte[stream.Length];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // A full buffer triggers a one-byte probe. Example: Length 4 with 6 bytes
                    // present: after 4 bytes the probe returns the fifth, the buffer doubles to 8,
                    // the loop reads the sixth, and the next Read returns 0.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Copies out just the bytes read, 6 of 8 in that example; when the buffer was
                // filled exactly, it is returned as is.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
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
    }
}
