/*
 * Turns objects into XML text and back by reflection, taking type facts from ObjectCache.
 * Serialize sends non-primitive collections to SerializeCollection and everything else to the
 * private Serialize. That method writes primitive properties as child elements or attributes and
 * recurses into complex ones, building all text by string concatenation. DeSerialize parses with
 * XmlDocument, creates the target through Activator.CreateInstance, and fills it from the node's
 * attributes and children. It matches each one to a property by XmlElementAttribute name or by
 * property name in any case, so every target and nested complex type needs a public parameterless
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Security;
using System.Xml;
using DortaVel.SimpleRest.Serialization.Attributes;

namespace DortaVel.SimpleRest.Serialization
{
    public class XmlSerializer
    {
        public string Serialize(object obj)
        {
            if(obj == null)
                return String.Empty;

            TypeCacheItem item = ObjectCache.GetType(obj);
            // A string is both a collection and primitive, so it takes the element path below
            // instead of being split into characters.
            if(item.IsCollection && !item.IsPrimitive)
            {
                return this.SerializeCollection(obj);
            }
            else
                return Serialize(obj, null);
        }

        /// <summary>
        /// Writes one element followed by a newline. Null becomes &lt;key /&gt;, text holding
        /// '&lt;' or '&gt;' is wrapped in CDATA with any "]]&gt;" split across two sections, and
        /// other text is escaped. For key Name and value a&lt;b this gives
        /// &lt;Name&gt;&lt;![CDATA[a&lt;b]]&gt;&lt;/Name&gt;.
        /// </summary>
        private string GetXmlString(string key, string value)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<").Append(key);
            if(value == null)
                builder.Append(" />");
            else
            {
                if(value.Contains<char>('<') || value.Contains<char>('>'))
                    builder.Append("><![CDATA[").Append(value.Replace("]]>", "]]]]><![CDATA[>")).Append("]]></").Append(key).Append(">");
                else
                    builder.Append(">").Append(SecurityElement.Escape(value)).Append("</").Append(key).Append(">");
            }
            builder.Append("\n");
            return builder.ToString();
        }

        private string Serialize(object obj, string parent = null)
        {
            StringBuilder builder = new StringBuilder();

            Type objType = ObjectCache.GetType(obj).Target;
            string attributeBuilder = "";
            // The element name is the type's XmlNameAttribute name if present, else the parent's
            // property name, else the type name.
            string temporaryKey = objType.Name;

            if(parent != null)
                temporaryKey = parent;

            Attributes.XmlNameAttribute xmlNameAttribute = ObjectCache.GetAttribute<Attributes.XmlNameAttribute>(objType);
            if(xmlNameAttribute != null)
                temporaryKey = xmlNameAttribute.Name;

            if(obj == null)
            {
                builder.Append(GetXmlString(temporaryKey, null));
                return builder.ToString();
            }
            else
            {
                // The opening tag is kept apart from the body so that attribute-mapped properties
                // can be inserted into it while the properties are walked.
                attributeBuilder = "<" + temporaryKey + ">\n";
                if(ObjectCache.IsPrimiviteType(objType))
                {
                    // A primitive root is written as escaped text between the tags, so the int 5
                    // gives "<Int32>\n5</Int32>".
                    builder.Append(SecurityElement.Escape(obj.ToString()));
                }
                else
                {
                    foreach(PropertyInfo propertyInfo in ObjectCache.GetProperties(objType))
                    {
                        object propertyValue = propertyInfo.GetValue(obj, null);
                        Attributes.XmlElementAttribute xmlAtt = null;
                        string propertyName = propertyInfo.Name;
						object[] attributes = propertyInfo.GetCustomAttributes(true);
						foreach(object att in attributes)
						{
							if(att is Attributes.XmlElementAttribute)
							{
								xmlAtt = att as Attributes.XmlElementAttribute;
							}
						}
                        // filter out any non-legal xml elements names
                        if(xmlAtt != null && !String.IsNullOrEmpty(xmlAtt.Name))
                        {
                            // A custom name may hold only letters and digits, so one with '_', '-'
                            // or '.' throws.
                            propertyName = xmlAtt.Name;
                            foreach(char c in propertyName)
                                if(!Char.IsLetterOrDigit(c))
                                    throw new Exception("The property name may not contain illegal xml characters.");
                        }
						
                        if(ObjectCache.IsPrimiviteType(propertyInfo.PropertyType))
                        {
                            if(xmlAtt != null && xmlAtt.IsXmlAttribute)
                            {
                                // The tag's '>' is replaced by the attribute plus '>'. Escape
                                // turns any '>' in a value into &gt;, so only one '>' is ever
                                // present: "<Person>\n" with Id 7 becomes "<Person Id=\"7\">\n". A
                                // null value gives an empty attribute.
                                attributeBuilder = attributeBuilder.Replace(">", " " + propertyName + "=\"" + (propertyValue == null ? "" : SecurityElement.Escape(propertyValue.ToString())) + "\">");
                            }
                            else
                            {
                                if(propertyValue != null)
                                    builder.Append(GetXmlString(propertyName, propertyValue.ToString()));
                                else
                                    builder.Append(GetXmlString(propertyName, null));
                            }
                        }
                        else
                        {
                            if(xmlAtt != null)
                            {
                                if(xmlAtt.IsXmlAttribute)
                                    throw new Exception("A complex object may not be represented as an xml attribute.");
                            }

                            if(propertyValue == null)
                            {
                                // A null complex property becomes a self-closing element under its
                                // property name, not its XmlElementAttribute name.
                                builder.Append(GetXmlString(propertyInfo.Name, null));
                            }
                            else
                            {
                                // A collection property is wrapped in an element named after the
                                // property, unless its collection type has an XmlNameAttribute.
                                if(ObjectCache.IsCollectionType(propertyInfo.PropertyType) && !ObjectCache.IsPrimiviteType(propertyInfo.PropertyType))
                                {
                                    ObjectCache.GetGenericArgumentForCollection(propertyInfo.PropertyType);
                                    builder.Append(SerializeCollection(propertyValue, propertyInfo)).Append("\n");

                                }
                                else builder.Append(Serialize(propertyValue, propertyInfo.Name)).Append("\n");
                            }
                        }
                    }
                }

                builder.Append("</").Append(temporaryKey).Append(">");
                // The opening tag holds all attribute-mapped properties by now, so it is joined to
                // the body last.
                return attributeBuilder + builder.ToString();
            }

        }

        /// <summary>
        /// Writes a wrapper element with one child per item. Complex items are serialized under
        /// their runtime type name; primitive and null items become text elements named after the
        /// element type. A root List&lt;int&gt; of 1 and 2 gives &lt;ArrayOfInt32&gt; holding
        /// &lt;Int32&gt;1&lt;/Int32&gt; and &lt;Int32&gt;2&lt;/Int32&gt;.
        /// </summary>
        private string SerializeCollection(object obj, PropertyInfo associatedPropertyInfo = null)
        {
            StringBuilder builder = new StringBuilder();
            Type type = ObjectCache.GetType(obj).Target;
            Attributes.XmlNameAttribute xmlNameAttribute = ObjectCache.GetAttribute<Attributes.XmlNameAttribute>(type);
            Type genericArg = ObjectCache.GetGenericArgumentForCollection(type);
            string arrayName = "";
            if(associatedPropertyInfo != null && xmlNameAttribute == null)
                arrayName = associatedPropertyInfo.Name;
            else
                arrayName = xmlNameAttribute == null ? "ArrayOf" + genericArg.Name : xmlNameAttribute.Name;

            builder.Append("<").Append(arrayName).Append(">").Append("\n");

            IEnumerable enu = obj as IEnumerable;

            foreach(object o in enu)
            {
                TypeCacheItem item = ObjectCache.GetType(o);
                if(item != null && !item.IsPrimitive)
                    builder.Append(this.Serialize(o, item.Target.Name)).Append("\n");
                else
                    builder.Append(this.GetXmlString(genericArg.Name, o == null ? null : o.ToString()));
            }

            builder.Append("</").Append(arrayName).Append(">");
            return builder.ToString();
        }

        /// <summary>
        /// Convert.ChangeType returns the object unchanged when it already has type T, so complex
        /// results pass through.
        /// </summary>
        public T DeSerialize<T>(string content)
        {
            return (T)Convert.ChangeType(DeSerialize(content, typeof(T)), typeof(T));
        }

        public object DeSerialize(string content, Type type)
        {
            // For a primitive type the whole content is converted as text without parsing XML, so
            // "42" read as int gives 42.
            if(ObjectCache.IsPrimiviteType(type))
                return Convert.ChangeType(content, type);
            else
            {
                object obj = Activator.CreateInstance(type);
                XmlDocument doc = new XmlDocument();
                // With no resolver set, loading fetches no external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(content);

                // The document element is taken as the root, past any declaration or comment
                // before it.
                return this.DeSerialize(obj, doc.DocumentElement);
            }
        }

        /// <summary>
        /// Finds the property that a node or attribute name stands for: the one whose
        /// XmlElementAttribute gives it that name, else the one of that name in any case.
        /// </summary>
        private static PropertyInfo GetNamedProperty(Type type, string name)
        {
            // A matching XmlElementAttribute name wins even over a property whose own name
            // matches. The fallback lowercases, so Name, name and NAME find the same property.
            return ObjectCache.GetProperties(type).FirstOrDefault(p => p.GetCustomAttributes(typeof(Attributes.XmlElementAttribute), true).Cast<Attributes.XmlElementAttribute>().Any(a => a.Name == name))
                ?? ObjectCache.GetTypeProperty(type, name);
        }

        /// <summary>
        /// Fills an existing instance in place, first from the node's attributes, then from each
        /// child node as a collection item or a matching property.
        /// </summary>
        private object DeSerialize(object obj, XmlNode inputNode)
        {
            Type objType = ObjectCache.GetType(obj).Target;

            // Properties written as XML attributes come back from the node's own attributes; an
            // empty value of a value type gives its default value.
            foreach(XmlAttribute attribute in inputNode.Attributes ?? (IEnumerable)new XmlAttribute[0])
            {
                PropertyInfo attributeInfo = GetNamedProperty(objType, attribute.Name);
                if(attributeInfo != null && ObjectCache.IsPrimiviteType(attributeInfo.PropertyType))
                    attributeInfo.SetValue(obj, attribute.Value.Length == 0 && attributeInfo.PropertyType.IsValueType ? null
                        : attributeInfo.PropertyType == typeof(Guid) ? new Guid(attribute.Value)
                        : attributeInfo.PropertyType.IsEnum ? Enum.Parse(attributeInfo.PropertyType, attribute.Value)
                        : Convert.ChangeType(attribute.Value, attributeInfo.PropertyType), null);
            }

            foreach(XmlNode node in inputNode.ChildNodes)
            {
                // For an ordinary class this is null, or an argument taken from a generic base
                // type, and is used only when objType is a collection.
                Type genericArg = ObjectCache.GetGenericArgumentForCollection(objType);
                // When the object itself is a collection of primitives, each child's text becomes
                // one Add call. <ArrayOfInt32> with two <Int32> children adds two ints, and child
                // names are not checked.
                if(ObjectCache.IsCollectionType(objType) && ObjectCache.IsPrimiviteType(genericArg))
                {
                    // GetMethod finds Add by name, so the collection type needs exactly one public
                    // method named Add.
                    MethodInfo info = objType.GetMethod("Add");
                    if(genericArg.IsEnum)
                        info.Invoke(obj, new object[] {
							Convert.ChangeType(Enum.Parse(genericArg, node.InnerText), genericArg)
						});
                    else
                    {
                        // A Guid is built with its constructor because Convert.ChangeType has no
                        // string-to-Guid conversion.
                        if(genericArg.FullName == typeof(Guid).FullName)
                        {
                            object guid = new Guid(node.InnerText);
                            info.Invoke(obj, new object[] {
								guid
							});
                        }
                        else
                            info.Invoke(obj, new object[] {
								Convert.ChangeType(node.InnerText, genericArg)
							});
                    }
                }
                else
                {
                    // A custom element name is looked up first, then the property name in any
                    // case; nodes with no matching property are skipped.
                    PropertyInfo info = GetNamedProperty(objType, node.Name);
                    if(info != null)
                    {
                        if(ObjectCache.IsPrimiviteType(info.PropertyType))
                        {
                            object val = null;
                            // A null value was written as a self-closing element, whose text is
                            // empty, so a value type gets its default value.
                            if(info.PropertyType.IsValueType && String.IsNullOrEmpty(node.InnerText))
                                val = Activator.CreateInstance(info.PropertyType);
                            else
                            {
                                if(info.PropertyType == typeof(Guid))
                                {
                                    val = new Guid(node.InnerText);
                                }
                                else
                                {
                                    if(info.PropertyType.IsEnum)
                                    {
                                        // Enum.Parse takes a member name or its numeric text,
                                        // case-sensitively.
                                        val = Convert.ChangeType(Enum.Parse(info.PropertyType, node.InnerText), info.PropertyType);
                                    }
                                    else
                                        val = Convert.ChangeType(node.InnerText, info.PropertyType);
                                }
                            }
                            info.SetValue(obj, val, null);
                        }
                        else
                        {
                            if(ObjectCache.IsCollectionType(info.PropertyType))
                            {
                                // The collection is created through a constructor taking the child
                                // count as its one argument, as List<T> offers with its capacity.
                                object o = Activator.CreateInstance(info.PropertyType, node.ChildNodes.Count);
                                int i = 0;
                                // Primitive items are read from their text, one Add per child, as
                                // for a collection of primitives above.
                                if(ObjectCache.IsPrimiviteType(ObjectCache.GetGenericArgumentForCollection(info.PropertyType)))
                                    this.DeSerialize(o, node);
                                else
                                {
                                    foreach(XmlNode subNode in node.ChildNodes)
                                    {
                                        // Each child node becomes a new item of the element type,
                                        // filled recursively from that child and then added
                                        // through Add.
                                        object temp = Activator.CreateInstance(ObjectCache.GetGenericArgumentForCollection(info.PropertyType));
                                        this.DeSerialize(temp, subNode);
                                        MethodInfo addMethod = info.PropertyType.GetMethod("Add");
                                        addMethod.Invoke(o, new object[] { temp });
                                        ++i;
                                    }
                                }
                                info.SetValue(obj, o, null);
                            }
                            else
                            {
                                // A nested complex property gets a new instance from its
                                // parameterless constructor, filled from the node.
                                object val = Activator.CreateInstance(info.PropertyType);
                                this.DeSerialize(val, node);
                                info.SetValue(obj, val, null);
                            }
                        }
                    }
                }
            }
            // The instance passed in is returned after being filled in place, which is why the
            // collection paths above can ignore the result.
            return obj;
        }
    }
}
