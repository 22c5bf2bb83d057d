/*
 * Builds XML text from an object graph and rebuilds objects from such text, keeping no instance
 * state, so one instance can serve any number of calls. Writing starts at the public Serialize,
 * which sends collections to SerializeCollection and everything else to the private Serialize.
 * Those two call each other for nested objects and collection properties, and each returns a
 * finished string that its caller splices in. Reading starts at DeSerialize, which parses the text
 * with XmlDocument, creates the root instance and hands it to the private DeSerialize. That method
 * recurses once per child node and uses GetNamedProperty to map names back to properties. By
 * default a nested object or collection is written under its property's name, which is also the
 * name the reader looks up.
 */
namespace SimpleRest.Serialization
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Text;
    using System.Xml;
    using Attributes;

    /// <summary>
    /// Converts objects to XML by reflecting over their public properties through TypeCache, and
    /// rebuilds objects by matching child element and attribute names to property names or to
    /// the names given by XmlElementAttribute.
    /// </summary>
    public class XmlSerializer
    {
        /// <summary>
        /// A top-level collection gets an ArrayOf-style root through SerializeCollection. Any other
        /// object, primitives included, goes through the private Serialize with no parent name, so
        /// its element is named after its type or the type's XmlName.
        /// </summary>
        public string Serialize(object obj)
        {
            // Null gives an empty string, not an element.
            if (obj == null) 
            {
                return string.Empty;
            }

            var type = TypeCache.GetType(obj);
            
            if (type.IsCollection && !type.IsPrimitive)
            {
                return SerializeCollection(obj);
            }

            return Serialize(obj, null);
        }

        /// <summary>
        /// Writes one complete element for a primitive value and ends it with a newline. Null gives
        /// a self-closing element, so "&lt;Age /&gt;" stands for a null Age. Text holding an angle
        /// bracket is wrapped in CDATA rather than escaped. Other text is escaped by
        /// SecurityElement.Escape, which turns &amp;, &lt;, &gt;, quotes and apostrophes into
        /// entities.
        /// </summary>
        private string GetXmlString(string key, string value)
        {
            var sb = new StringBuilder();

            sb.Append("<").Append(key);
            
            if (value == null)
            {
                sb.Append(" />");
            }
            else if (value.Contains('<') || value.Contains('>'))
            {
               // Each "]]>" inside the value is split across two CDATA sections so it cannot end
               // the section early: "a]]>b" becomes <![CDATA[a]]]]><![CDATA[>b]]>.
               sb.Append("><![CDATA[").Append(value.Replace("]]>", "]]]]><![CDATA[>")).Append("]]></").Append(key).Append(">");
            }
            else
            {
                sb.Append(">").Append(SecurityElement.Escape(value)).Append("</").Append(key).Append(">");
            }
            
            sb.Append("\n");

            return sb.ToString();
        }

        /// <summary>
        /// Writes obj as one element with a child element per property. The name starts as the
        /// type's name and is replaced by parent when a caller passes a property name. It is then
        /// replaced again by the type's XmlName if there is one, so the type's XmlName wins over
        /// the property name.
        /// </summary>
        private string Serialize(object obj, string parent = null)
        {
            var sb = new StringBuilder();
            var type = TypeCache.GetType(obj).Target;
            // The start tag is kept apart from the body and joined only on return. This lets
            // properties written as XML attributes be added to it after earlier properties have
            // already become child elements.
            var xmlOpen = "";
            var instanceName = type.Name;

            if (parent != null)
            {
                instanceName = parent;
            }

            var xmlNameAttribute = TypeCache.GetAttribute<XmlNameAttribute>(type);

            if (xmlNameAttribute != null)
            {
                instanceName = xmlNameAttribute.Name;
            }

            if (obj == null)
            {
                sb.Append(GetXmlString(instanceName, null));
            }
            else
            {
                xmlOpen = "<" + instanceName + ">\n";

                // A primitive object becomes escaped text inside its element: 5 under the name
                // Int32 gives "<Int32>\n5</Int32>".
                if (TypeCache.IsPrimiviteType(type, true))
                {
                    sb.Append(SecurityElement.Escape(obj.ToString()));
                }
                else
                {
                    foreach (var propertyInfo in TypeCache.GetProperties(type))
                    {
                        var value = propertyInfo.GetValue(obj, null);
                        XmlElementAttribute xmlElementAttribute = null;
                        var elementName = propertyInfo.Name;

                        //get type annotations:
                        var attributes = propertyInfo.GetCustomAttributes(true);
                    
                        // If several XmlElementAttribute instances come back, the last one is
                        // used.
                        foreach (var attribute in attributes)
                        {
                            if (attribute is XmlElementAttribute)
                            {
                                xmlElementAttribute = attribute as XmlElementAttribute;
                            }
                        }

                        if (xmlElementAttribute != null && !string.IsNullOrEmpty(xmlElementAttribute.Name))
                        {
                            elementName = xmlElementAttribute.Name;

                            // A custom name may hold only letters and digits, so a name such as
                            // "first_name" throws here. The property's own name is not checked.
                            foreach (var character in elementName)
                            {
                                if (!char.IsLetterOrDigit(character))
                                {
                                     throw new Exception("The property name may not contain illegal xml characters.");
                                }
                            }
                        }

                        if (TypeCache.IsPrimiviteType(propertyInfo.PropertyType, true))
                        {
                            // Primitive values become child elements unless marked IsXmlAttribute.
                            // A null value becomes a self-closing element through GetXmlString.
                            if (xmlElementAttribute == null || !xmlElementAttribute.IsXmlAttribute)
                            {
                                if (value != null)
                                {
                                    sb.Append(GetXmlString(elementName, value.ToString()));
                                }
                                else
                                {
                                    sb.Append(GetXmlString(elementName, null));
                                }
                            }
                            else
                            {
                                // The attribute goes in before the start tag's one '>', so
                                // attributes collect in property order: "<Item>\n" becomes "<Item
                                // Id=\"5\">\n" and then "<Item Id=\"5\" Code=\"x\">\n". Escaping
                                // turns any '>' in the value into an entity, so later Replace
                                // calls still find only the tag's own '>'. Null is written as an
                                // empty attribute.
                                xmlOpen = xmlOpen.Replace(">", " " + elementName + "=\"" + (value == null ? "" : SecurityElement.Escape(value.ToString())) + "\">");
                            }
                        }
                        else
                        {
                            if (xmlElementAttribute != null && xmlElementAttribute.IsXmlAttribute)
                            {
                                throw new Exception("A complex object may not be represented as an xml attribute.");
                            }
                            else
                            {
                                // Null, collection and nested values are all named by the
                                // property's own name in this branch, not by a custom element
                                // name.
                                if (value == null)
                                {
                                    sb.Append(GetXmlString(propertyInfo.Name, null));
                                }
                                else if (TypeCache.IsCollectionType(propertyInfo.PropertyType) && !TypeCache.IsPrimiviteType(propertyInfo.PropertyType, true))
                                {
                                    TypeCache.GetGenericArgumentForCollection(propertyInfo.PropertyType);
                                    // The property is passed so the collection's root takes the
                                    // property's name, unless the collection type has an XmlName.
                                    sb.Append(this.SerializeCollection(value, propertyInfo)).Append("\n");
                                }
                                else
                                {
                                    // The property name becomes the nested object's element name
                                    // unless the value's type carries an XmlName.
                                    sb.Append(Serialize(value, propertyInfo.Name)).Append("\n");
                                }
                            }
                        }
                    }
                }

                sb.Append("</").Append(instanceName).Append(">");
            }

            return xmlOpen + sb.ToString();
        }

        /// <summary>
        /// Writes a root element around one element per item. The root takes the property's name
        /// when a property is given and the collection type has no XmlName; otherwise it takes the
        /// XmlName, or "ArrayOf" plus the element type's name. Assuming TypeCache counts int as
        /// primitive, a top-level List&lt;int&gt; of 1 and 2 gives
        /// "&lt;ArrayOfInt32&gt;\n&lt;Int32&gt;1&lt;/Int32&gt;\n&lt;Int32&gt;2&lt;/Int32&gt;\n&lt;/ArrayOfInt32&gt;".
        /// </summary>
        private string SerializeCollection(object obj, PropertyInfo associatedPropertyInfo = null)
        {
            var sb = new StringBuilder();
            var type = TypeCache.GetType(obj).Target;
            var xmlNameAttribute = TypeCache.GetAttribute<XmlNameAttribute>(type);
            var collectionType = TypeCache.GetGenericArgumentForCollection(type);
            var rootName = "";

            if (associatedPropertyInfo != null && xmlNameAttribute == null)
            {
                rootName = associatedPropertyInfo.Name;
            }
            else
            {
                rootName = xmlNameAttribute == null ? "ArrayOf" + collectionType.Name : xmlNameAttribute.Name;
            }

            sb.Append("<").Append(rootName).Append(">").Append("\n");

            var arr = obj as IEnumerable;

            foreach (var subObj in arr)
            {
                var typeFromObject = TypeCache.GetType(subObj);

                // Complex items are named after their own runtime type, or its XmlName, so a
                // derived item keeps its own name. Primitive items, and any item for which
                // TypeCache.GetType gives null, are named after the collection's element type,
                // with null written as a self-closing element.
                if (typeFromObject != null && !typeFromObject.IsPrimitive)
                {
                    sb.Append(Serialize(subObj, typeFromObject.Target.Name)).Append("\n");
                }
                else
                {
                    sb.Append(GetXmlString(collectionType.Name, subObj == null ? null : subObj.ToString()));
                }
            }
            
            sb.Append("</").Append(rootName).Append(">");

            return sb.ToString();
        }

        /// <summary>
        /// Convert.ChangeType returns an object that is not IConvertible unchanged when its type is
        /// exactly the target. A complex result, created as typeof(T) itself, therefore passes
        /// through, while a primitive result is converted again.
        /// </summary>
        public T DeSerialize<T>(string content)
        {
            return (T)Convert.ChangeType(this.DeSerialize(content, typeof(T)), typeof(T));
        }

        public object DeSerialize(string content, Type type)
        {
            // A primitive target reads content as the bare value with no XML around it, so
            // DeSerialize<int>("42") gives 42. Convert.ChangeType parses with the current culture.
            if (TypeCache.IsPrimiviteType(type, true))
            {
                return Convert.ChangeType(content, type);
            }

            // The target type needs a parameterless constructor. LoadXml throws XmlException on
            // text that is not well-formed.
            var obj = Activator.CreateInstance(type);
            var doc = new XmlDocument();
            doc.LoadXml(content);

            // The document element is taken as the root, past any declaration or comment before
            // it, and its children are matched against the properties of obj.
            return this.DeSerialize(obj, doc.DocumentElement);
        }

        /// <summary>
        /// Finds the property that a node or attribute name stands for: the one whose
        /// XmlElementAttribute gives it that name, else the one of that name in any case.
        /// </summary>
        private static PropertyInfo GetNamedProperty(Type type, string name)
        {
            // The custom-name test runs first and uses ==, so it is case-sensitive. A property
            // given the name "id" through XmlElementAttribute wins over another property whose own
            // name matches. Among several custom matches, the first in TypeCache.GetProperties
            // order is taken.
            return TypeCache.GetProperties(type).FirstOrDefault(p => p.GetCustomAttributes(typeof(XmlElementAttribute), true).Cast<XmlElementAttribute>().Any(a => a.Name == name))
                ?? TypeCache.GetTypeProperty(type, name);
        }

        /// <summary>
        /// Fills obj in place and returns the same instance. A collection of primitives gets one
        /// Add call per child node. Otherwise each child is matched to a property by its custom or
        /// own name, and names with no matching property are skipped.
        /// </summary>
        private object DeSerialize(object obj, XmlNode inputNode)
        {
            var type = TypeCache.GetType(obj).Target;

            // Properties written as XML attributes come back from the node's own attributes.
            // An empty value of a value type, written for null, gives null or the default value.
            foreach (XmlAttribute attribute in inputNode.Attributes ?? (IEnumerable)new XmlAttribute[0])
            {
                var attributeProperty = GetNamedProperty(type, attribute.Name);
                if (attributeProperty != null && TypeCache.IsPrimiviteType(attributeProperty.PropertyType, true))
                {
                    var attributeType = TypeCache.GetNullableUnderlyingType(attributeProperty.PropertyType) ?? attributeProperty.PropertyType;
                    // A string property is not a value type, so an empty attribute gives it ""
                    // rather than null. Enum.Parse accepts a member name or a number.
                    // Convert.ChangeType uses the current culture, as does the ToString used when
                    // writing.
                    attributeProperty.SetValue(obj, attribute.Value.Length == 0 && attributeType.IsValueType ? null
                        : attributeType == typeof(Guid) ? new Guid(attribute.Value)
                        : attributeType.IsEnum ? Enum.Parse(attributeType, attribute.Value)
                        : Convert.ChangeType(attribute.Value, attributeType), null);
                }
            }

            // XmlDocument drops whitespace-only text by default, so the newlines written between
            // elements do not appear here as child nodes.
            foreach (var childNode in inputNode.ChildNodes)
            {
                var node = childNode as XmlNode;
                var argType = TypeCache.GetGenericArgumentForCollection(type);

                // When obj is itself a collection of primitives, as when the collection-property
                // branch below recurses with a new collection, every child node is one item,
                // whatever its name, read from its InnerText.
                if (TypeCache.IsCollectionType(type) && TypeCache.IsPrimiviteType(argType, true))
                {
                    var addMethod = type.GetMethod("Add");
                    
                    if (argType.IsEnum)
                    {
                        addMethod.Invoke(obj, new [] { Convert.ChangeType(Enum.Parse(argType, node.InnerText), argType) });
                    }
                    else if (argType.FullName == typeof(Guid).FullName)
                    {
                        var guid = new Guid(node.InnerText);
                        addMethod.Invoke(obj, new object[] { guid });
                    }
                    else
                    {
                        addMethod.Invoke(obj, new [] { Convert.ChangeType(node.InnerText, argType) });
                    }
                }
                else
                {
                    foreach (var child in node.Attributes)
                    {
                    }

                    var propertyInfo = GetNamedProperty(type, node.Name);

                    if (propertyInfo != null)
                    {
                        if (TypeCache.IsPrimiviteType(propertyInfo.PropertyType, true))
                        {
                            object value = null;
                            // A nullable property takes a value of its underlying type.
                            var valueType = TypeCache.GetNullableUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;

                            // A null value was written as a self-closing element, whose text is
                            // empty: a value type then gets null or its default value.
                            if (propertyInfo.PropertyType.IsValueType && string.IsNullOrEmpty(node.InnerText))
                            {
                                // For example, int? gets null and int gets 0. A string property is
                                // not a value type, so an empty element gives it "" rather than
                                // null.
                                value = Activator.CreateInstance(propertyInfo.PropertyType);
                            }
                            else if (valueType == typeof(Guid))
                            {
                                value = new Guid(node.InnerText);
                            }
                            else if (valueType.IsEnum)
                            {
                                value = Convert.ChangeType(Enum.Parse(valueType, node.InnerText), valueType);
                            }
                            else
                            {
                                value = Convert.ChangeType(node.InnerText, valueType);
                            }

                            propertyInfo.SetValue(obj, value, null);
                        }
                        else if (TypeCache.IsCollectionType(propertyInfo.PropertyType))
                        {
                            // The child-node count is passed as the constructor argument, so the
                            // collection type needs a constructor taking one int, as List<T> has.
                            // Primitive items are read from their text, one Add per child, as for a
                            // collection of primitives above. Otherwise each child becomes a new
                            // element object, which needs a parameterless constructor.
                            var newCollection = Activator.CreateInstance(propertyInfo.PropertyType, node.ChildNodes.Count);
                            int i = 0;
                            // Primitive items reuse the collection-of-primitives branch above by
                            // recursing with the new collection as obj.
                            if (TypeCache.IsPrimiviteType(TypeCache.GetGenericArgumentForCollection(propertyInfo.PropertyType), true))
                            {
                                DeSerialize(newCollection, node);
                            }
                            else
                            {
                                foreach (var innerNode in node.ChildNodes)
                                {
                                    // Each child is read as the collection's element type whatever
                                    // its name, so a child written for a derived type yields an
                                    // instance of the element type.
                                    var newObject = Activator.CreateInstance(TypeCache.GetGenericArgumentForCollection(propertyInfo.PropertyType));
                                    DeSerialize(newObject, innerNode as XmlNode);

                                    var methodInfo = propertyInfo.PropertyType.GetMethod("Add");
                                    methodInfo.Invoke(newCollection, new [] { newObject });
                                    i++;
                                }
                            }

                            // The property receives the new collection; any collection it already
                            // held is replaced, not added to.
                            propertyInfo.SetValue(obj, newCollection, null);
                        }
                        else
                        {
                            // A nested object is a new instance, which needs a parameterless
                            // constructor. It is filled from the child node and then assigned,
                            // replacing any existing value.
                            var newObject = Activator.CreateInstance(propertyInfo.PropertyType);
                            DeSerialize((newObject), node);
                            propertyInfo.SetValue(obj, newObject, null);
                        }
                    }
                }
            }

            return obj;
        }
    }
}
