/*
 * Event data naming the service whose documentation is requested. A handler may call
 * SetOptionsHandler to supply a DocumentationHandler, which is read back through the internal
 * OptionsHandler.
 */
using System;

namespace SimpleRest.Core.Extensions.Documentation
{
    public class ServiceDocumentationRequestedEventArgs : EventArgs
    {
        public readonly Type ServiceType;

        public ServiceDocumentationRequestedEventArgs(Type serviceType)
        {
            this.ServiceType = serviceType;
        }

        internal DocumentationHandler OptionsHandler { get; set; }

        public void SetOptionsHandler(DocumentationHandler handler)
        {
            this.OptionsHandler = handler;
        }
    }
}
