/*
 * Reads form-urlencoded request bodies into objects and never writes responses. DeSerialize
 * decodes the body into a key-to-value dictionary, joining repeated keys, and passes it with the
 * target type to UrlEncodedFormPostSerializer. CanDeserialize also defers to that serializer for
 * any non-null type.
 */
using SimpleRest.Core.Extensions.Documentation;
using SimpleRest.Core.Extensions.DragAndDrop;
using SimpleRest.Core.Extensions.Exceptions;
using SimpleRest.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace SimpleRest.Core.Extensions.Media
{
    [GeneralDescription("Form url encoding media type support.  Only Content-Type is supported for this formatter.  Specifying this media type formatter in the Accept header will result in a 415 status code.")]
    public class FormUrlEncodingMediaTypeFormatter : IMediaTypeFormatter
    {
        public IEnumerable<string> SupportedMediaTypes
        {
            // Returns a new one-item list on each call.
            get { return new List<string>() { "application/x-www-form-urlencoded" }; }
        }

        public Stream Serialize(object obj)
        {
            // Serializing always throws, naming the Accept header, so asking for this media type
            // in Accept ends in 415.
            throw new MediaTypeNotSupportedException(false);
        }

        private readonly UrlEncodedFormPostSerializer _serializer = new UrlEncodedFormPostSerializer();

        public object DeSerialize(Stream stream, Type type)
        {
            // Reads the whole body from its start, however many Read calls that takes.
            byte[] inputByteArray = FileSystemWatcherUtility.ReadToEnd(stream);

            Dictionary<string, string> parsedQueryString = new Dictionary<string, string>();
            var inputString = Encoding.UTF8.GetString(inputByteArray);

            var all = inputString.Split('&');
            foreach (var q in all)
            {
                // Keys and values are URL-decoded, so "+" and "%20" become spaces. Only text up to
                // a second "=" is kept, so "a=b=c" gives the value "b", and a bare "flag" gives an
                // empty value.
                var pair = q.Split('=');
                var left = HttpUtility.UrlDecode(pair[0]);

                var right = "";
                if (pair.Length > 1)
                {
                    right = HttpUtility.UrlDecode(pair[1]);
                }

                // A repeated key, as multi-select lists and checkbox groups send, keeps every value
                // joined with commas. An empty body gives one empty key with an empty value.
                parsedQueryString[left] = parsedQueryString.ContainsKey(left) ? parsedQueryString[left] + "," + right : right;
            }

            // The serializer maps the collected keys and values onto a new instance of the given
            // type.
            return _serializer.DeSerialize(type, parsedQueryString);
        }

        /// <summary>
        /// True only for a null type; every real type is refused.
        /// </summary>
        public bool CanSerialize(Type type)
        {
            if(type == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null type is accepted; other types depend on whether the form serializer can fill
        /// them.
        /// </summary>
        public bool CanDeserialize(Type type)
        {
            if(type == null)
            {
                return true;
            }
            return _serializer.CanDeserialize(type);
        }

    }
}
