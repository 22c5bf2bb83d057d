/*
 * Converts objects to and from JSON with Json.NET, always as UTF-8 text. Serialize encodes the
 * JSON string into a new MemoryStream that starts at position 0. DeSerialize reads the whole input
 * through ReadToEnd, decodes it and lets JsonConvert build an instance of the requested type.
 * ReadToEnd reads a seekable stream from its start and puts the caller's position back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Newtonsoft.Json;

using DortaVel.SimpleRest.Core.Routing;
using DortaVel.SimpleRest.Core.Discovery;

namespace DortaVel.SimpleRest.Core.Extensions.Media
{
    public class JsonMediaTypeFormatter : IMediaTypeFormatter
    {
        public IEnumerable<string> SupportedMediaTypes
        {
            get
            {
                // A new list is built on each call, so a caller that changes it does not change
                // the formatter.
                return new List<string>(new string[] { "application/json", "application/x-javascript", "text/javascript", "text/json", "text/x-javascript", "text/x-json" });
            }
        }

        public System.IO.Stream Serialize(object obj)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj)));
        }

        public object DeSerialize(System.IO.Stream stream, Type type)
        {
            return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(ReadToEnd(stream)), type);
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
                // The first buffer is sized from the stream's reported Length; a zero Length gives
                // an empty buffer, the first Read asks for zero bytes and an empty array is
                // returned.
                byte[] readBuffer = new byte[stream.Length];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is full, one extra byte is probed to tell the end of the
                    // stream from more data. Example: Length 10 but 12 bytes present: after 10
                    // bytes the probe returns byte 11, the buffer grows to 20, one more byte is
                    // read, giving 12 in total.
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
                // Trims the result to the bytes actually read, 12 of 20 in that example.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                // Runs even if reading throws, so the caller's position is restored in every case.
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }
    }
}
