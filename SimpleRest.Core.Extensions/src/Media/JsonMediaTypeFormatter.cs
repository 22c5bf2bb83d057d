/*
 * Converts objects to and from JSON text with Newtonsoft's JsonConvert, for the six JSON media
 * types it advertises. Serialize returns a new MemoryStream of UTF-8 bytes, indented when
 * IsMediaFormatted is set. DeSerialize rewinds the incoming stream, reads it whole through
 * ReadToEnd, decodes it as UTF-8 and converts it to the requested type. Both capability checks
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

namespace SimpleRest.Core.Extensions.Media
{
    [GeneralDescription("Json media type support.")]
    public class JsonMediaTypeFormatter : IMediaTypeFormatter
    {
        /// <summary>
        /// Gets or sets a value indicating whether the serializer should produce indented output.
        /// </summary>
        public bool IsMediaFormatted { get; set; }

        public IEnumerable<string> SupportedMediaTypes
        {
            get
            {
                // A new list is built on each read, so a caller that changes the list affects
                // nothing here.
                return new List<string>()
                {
                    "application/json",
                    "application/x-javascript",
                    "text/javascript",
                    "text/json",
                    "text/x-javascript",
                    "text/x-json"
                };
            }
        }

        public Stream Serialize(object obj)
        {
            string outString = null;

            if (IsMediaFormatted)
            {
                outString = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
            }
            else
            {
                outString = JsonConvert.SerializeObject(obj);
            }

            // A MemoryStream built over a byte array starts at position 0, so a caller can read it
            // straight away.
            return new MemoryStream(Encoding.UTF8.GetBytes(outString));
        }

        public object DeSerialize(Stream stream, Type type)
        {
            // A null stream, an empty stream or a null target type gives null rather than an
            // error.
            if (stream == null || stream.Length == 0 || type == null)
            {
                return null;
            }

            // Reads the whole body from its start, however many Read calls that takes.
            var itemBytes = ReadToEnd(stream);

            // Covers a stream that reports a length but yields no bytes when read.
            if (itemBytes.Length == 0)
            {
                return null;
            }

            return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(itemBytes), type);
        }

        /// <summary>
        /// Returns exactly the bytes the stream yields from position 0, then puts a seekable
        /// stream's position back. The buffer starts at stream.Length; when it fills, one extra
        /// byte is probed, and if one comes the buffer doubles. Example: Length 4 with 5 bytes
        /// available: 4 bytes fill the buffer, ReadByte gets the fifth, the buffer grows to 8 with
        /// a total of 5, the next Read returns 0, and a trimmed 5-byte copy is returned.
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
            // Both branches give true, so any type, null included, is accepted.
            return type == null ? true : true;
        }

        public bool CanDeserialize(Type type)
        {
            return type == null ? true : true;
        }
    }
}
