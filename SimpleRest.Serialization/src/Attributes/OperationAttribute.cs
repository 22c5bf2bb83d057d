/*
 * An attribute that carries only a Name string and sets no AttributeUsage limits.
 */
using System;

namespace SimpleRest.Serialization.Attributes
{
    public class OperationAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
