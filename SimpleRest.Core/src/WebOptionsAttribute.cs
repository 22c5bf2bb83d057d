/*
 * Marks a method as an operation for HTTP OPTIONS; the constructor fixes the verb, and UriTemplate
 * may be set or left null.
 */
using System;

namespace SimpleRest.Core
{
    [AttributeUsage(AttributeTargets.Method)]
    public class WebOptionsAttribute : Attribute, IWebInvokeAttribute
    {
        #region Constructor

        public WebOptionsAttribute()
        {
            Method = "OPTIONS";
        }

        #endregion

        #region Attribute Implementation

        public string Method { get; private set; }

        public string UriTemplate { get; set; }

        #endregion
    }
}
