/*
 * Repeatable attribute on a service class or operation method documenting one status code with its
 * optional error code and description.
 */
using System;
using System.Net;

namespace SimpleRest.Core.Extensions.Documentation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class StatusCodeDescriptionAttribute : Attribute
    {
        public string ErrorCode { get; set; }
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Stores the enum as its number; for example, NotFound becomes 404.
        /// </summary>
        public HttpStatusCode GetValue()
        {
            return new HttpStatusCode()
            {
                ErrorCode = this.ErrorCode,
                StatusCode = (int)StatusCode,
                Description = Description
            };
        }
    }
}
