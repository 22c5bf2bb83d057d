/*
 * Marks a method as a POST operation; Method is always "POST", only UriTemplate is settable, and
 * AllowMultiple is unset, so one per method.
 */
using System;

namespace SimpleRest.Core {
    [AttributeUsage(AttributeTargets.Method)]
    public class WebPostAttribute : Attribute, IWebInvokeAttribute {
        public WebPostAttribute() {
            Method = "POST";
        }

        public string Method { get; private set; }

        public string UriTemplate { get; set; }
    }
}
