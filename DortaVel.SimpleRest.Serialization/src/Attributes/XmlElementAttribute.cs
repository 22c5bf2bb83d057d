/*
 * Gives a property an XML name and, through IsXmlAttribute, writes it as an attribute instead of a
 * child element.
 */
using System;

namespace DortaVel.SimpleRest.Serialization.Attributes
{
	[AttributeUsage(AttributeTargets.Property)]
	public class XmlElementAttribute : XmlNameAttribute
	{
		public bool IsXmlAttribute { get; set; }

		public XmlElementAttribute() : base() {}
	}
}
