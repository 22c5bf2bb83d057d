/*
 * Declares a formatter that turns objects into streams and back for its listed media types.
 */
namespace SimpleRest.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public interface IMediaTypeFormatter
    {
        IEnumerable<string> SupportedMediaTypes { get; }

        Stream Serialize(object obj);

        /// <summary>
        /// The Type argument tells the formatter which kind of object to build from the stream.
        /// </summary>
        object DeSerialize(Stream item, Type type);

        bool CanSerialize(Type type);

        bool CanDeserialize(Type type);
    }
}
