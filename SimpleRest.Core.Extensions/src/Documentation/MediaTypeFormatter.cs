using SimpleRest.Core.Extensions.Media;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SimpleRest.Core.Extensions.Documentation
{
    /// <summary>
    /// Documented form of a formatter, listing the media types it handles.
    /// </summary>
    public class MediaTypeFormatter
    {
        public string Description { get; set; }
        /// <summary>
        /// Each media type is written as a SupportedMediaType element.
        /// </summary>
        [XmlArrayItem(ElementName = "SupportedMediaType")]
        public List<string> SupportedMediaTypes { get; set; }
    }
}
