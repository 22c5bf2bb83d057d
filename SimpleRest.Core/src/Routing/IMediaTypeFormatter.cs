/*
 * Converts objects to and from streams and lists the media type strings it handles; DeSerialize
 * needs the target Type.
 */
using System.Collections.Generic;
using System.IO;

namespace SimpleRest.Core.Routing
    {
    public interface IMediaTypeFormatter
    {
        IEnumerable<string> SupportedMediaTypes { get; }

        Stream Serialize(object obj );

        object DeSerialize(Stream item, System.Type type);
    }
}
