/*
 * Attributes that give an XML name and target namespace; the element form, used on properties
 * only, also flags writing the value as an XML attribute.
 */
using System;

namespace SimpleRest.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property)]
    public class XmlNameAttribute : Attribute
    {
        public string Name { get; set; }
        public string TargetNamespace { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class XmlElementAttribute : XmlNameAttribute
    {
        public bool IsXmlAttribute { get; set; }
    }
}
