using System;

namespace SimpleRest.Core {
    [AttributeUsage(AttributeTargets.Method)]
    public class WebDeleteAttribute : Attribute, IWebInvokeAttribute {
        /// <summary>
        /// Method is fixed to DELETE, so callers set only UriTemplate.
        /// </summary>
        public WebDeleteAttribute() {
            Method = "DELETE";
        }

        public string Method { get; private set; }

        public string UriTemplate { get; set; }
    }
}
