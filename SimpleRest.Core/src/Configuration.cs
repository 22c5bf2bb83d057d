using System;
using System.Collections.Generic;

namespace SimpleRest.Core
{
    /// <summary>
    /// The constraints under which a registered service operates: its formatters, message
    /// handlers, error handler and the factory for its instances. None of them is null by default.
    /// </summary>
    public class Configuration
    {
        public Configuration()
        {
            MediaTypeFormatters = new List<IMediaTypeFormatter>();
            MessageHandlers = new List<IHttpMessageHandler>();
            ErrorHandler = delegate { };
            CreateServiceInstance = Activator.CreateInstance;
        }

        public List<IMediaTypeFormatter> MediaTypeFormatters { get; set; }

        /// <summary>
        /// Run in order before every operation; each may return a callback for the response.
        /// </summary>
        public List<IHttpMessageHandler> MessageHandlers { get; set; }

        /// <summary>
        /// Receives every exception raised while an operation is served.
        /// </summary>
        public ErrorHandler ErrorHandler { get; set; }

        public CreateInstanceHandler CreateServiceInstance { get; set; }
    }
}
