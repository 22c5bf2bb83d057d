/*
 * Marks a method as a PUT operation; Method is always "PUT", only UriTemplate is settable, and
 * AllowMultiple is unset, so one per method.
 */
using System;

namespace SimpleRest.Core {
    [AttributeUsage(AttributeTargets.Method)]
    public class WebPutAttribute : Attribute, IWebInvokeAttribute {
        public WebPutAttribute() {
            Method = "PUT";
        }

        public string Method { get; private set; }

        public string UriTemplate { get; set; }
    }
}
