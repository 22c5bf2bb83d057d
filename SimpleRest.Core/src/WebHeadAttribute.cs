/*
 * Tags a method as handling the HTTP HEAD verb, exposed through IWebInvokeAttribute with an
 * optional UriTemplate.
 */
using System;

namespace SimpleRest.Core
{
    [AttributeUsage(AttributeTargets.Method)]
    public class WebHeadAttribute : Attribute, IWebInvokeAttribute
    {
        public WebHeadAttribute()
        {
            Method = "HEAD";
        }

        /// <summary>
        /// Only the constructor assigns this, so it stays HEAD.
        /// </summary>
        public string Method { get; private set; }

        public string UriTemplate { get; set; }
    }
}
