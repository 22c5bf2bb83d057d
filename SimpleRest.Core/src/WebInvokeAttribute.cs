/*
 * Marks a method with any HTTP method string, stored from the constructor without checks, plus an
 * optional UriTemplate; AllowMultiple is unset, so one per method.
 */
using System;

namespace SimpleRest.Core {
    [AttributeUsage(AttributeTargets.Method)]
    public class WebInvokeAttribute : Attribute, IWebInvokeAttribute {
        public WebInvokeAttribute(string method) {
            Method = method;
        }

        public string Method { get; private set; }

        public string UriTemplate { get; set; }
    }
}
