/*
 * Attribute holding a free-text description for a service class, an operation method or a media
 * type formatter class.
 */
using System;

namespace SimpleRest.Core.Extensions.Documentation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public class GeneralDescriptionAttribute : Attribute
    {
        public string Description { get; set; }
        public GeneralDescriptionAttribute(string description)
        {
            this.Description = description;
        }
    }
}
