/*
 * Marks a method as a GET operation; Method is always "GET", only UriTemplate is settable, and
 * AllowMultiple is unset, so one per method.
 */
using System;

namespace SimpleRest.Core {
    [AttributeUsage(AttributeTargets.Method)]
    public class WebGetAttribute : Attribute, IWebInvokeAttribute {
        public WebGetAttribute() {
            Method = "GET";
        }

        public string Method { get; private set; }

        public string UriTemplate { get; set; }
    }
}
