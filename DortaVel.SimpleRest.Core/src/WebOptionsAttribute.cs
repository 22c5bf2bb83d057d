/*
 * Tags a method as handling the HTTP OPTIONS verb, exposed through IWebInvokeAttribute with an
 * optional UriTemplate.
 */
using System;

namespace DortaVel.SimpleRest.Core
{
    [AttributeUsage(AttributeTargets.Method)]
    public class WebOptionsAttribute : Attribute, IWebInvokeAttribute
    {
        public WebOptionsAttribute()
        {
            Method = "OPTIONS";
        }

        /// <summary>
        /// Only the constructor assigns this, so it stays OPTIONS.
        /// </summary>
        public string Method { get; private set; }

        public string UriTemplate { get; set; }
    }
}
