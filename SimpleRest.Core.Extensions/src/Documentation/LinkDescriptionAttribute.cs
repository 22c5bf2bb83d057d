/*
 * Repeatable attribute on a service class or operation method naming a related URI. The
 * one-argument constructor leaves the description null.
 */
using System;

namespace SimpleRest.Core.Extensions.Documentation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class LinkDescriptionAttribute : Attribute
    {
        public LinkDescriptionAttribute(string uri)
        {
            this.Uri = uri;
        }
        public LinkDescriptionAttribute(string uri, string description)
            : this(uri)
        {
            this.Description = description;
        }
        public string Uri { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Returns a new Link on each call, holding the current property values.
        /// </summary>
        public Link GetLink()
        {
            return new Link()
            {
                Uri = this.Uri,
                Description = this.Description
            };
        }
    }
}
