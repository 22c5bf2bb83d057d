/*
 * Builds an XML Schema document as text describing the public properties of one or more types.
 * Each public Serialize wraps the result in one xs:schema root and creates one Hashtable mapping
 * each type already written to its schema type name. Every nested call shares that Hashtable, so a
 * type reached twice is defined once and a type that refers to itself does not recurse endlessly.
 * The private Serialize(Type, Hashtable, StringBuilder) writes one type's element and complexType
 * and returns them. Definitions that other types can share, such as enums, guid, char and ArrayOf
 * types, are appended straight to the tracker builder so they sit at schema level. When formatting
 * is on, the final text is re-parsed with XDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SimpleRest.Serialization
{
    using Attributes;

    public class XsdSerializer
    {
        public readonly string CustomXmlNamespace = "jsxns";   

        /// <summary>
        /// Regular expression used as the xs:pattern of the guid simple type: 8-4-4-4-12 hex digits
        /// in either case inside curly braces. XSD patterns match the whole value, so a guid
        /// without braces does not fit it.
        /// </summary>
        public readonly string GuidRestrictionPattern = @"\{[a-fA-F0-9]{8}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{12}\}";

        /// <summary>
        /// Maps CLR types to built-in XSD type names without the xs: prefix, which callers add. int
        /// maps to integer, XSD's unbounded integer type, and byte maps to unsignedByte. Types not
        /// listed fall back to their CLR name in GetTypeName.
        /// </summary>
        public static readonly Dictionary<Type, string> XsdTypeMapping = new Dictionary<Type, string>
        {
            { typeof(string), "string" },
            { typeof(decimal), "decimal" },
            { typeof(int), "integer" },
            { typeof(bool), "boolean" },
            { typeof(DateTime), "dateTime" },
            { typeof(long), "long" },
            { typeof(short), "short" },
            { typeof(ushort), "unsignedShort" },
            { typeof(uint), "unsignedInt" },
            { typeof(ulong), "unsignedLong" },
            { typeof(byte), "unsignedByte" },
            { typeof(TimeSpan), "duration" },
            { typeof(double), "double" },
            { typeof(float), "float" }
        };

        /// <summary>
        /// When true, the finished text is re-parsed with XDocument.Parse and returned indented.
        /// Parsing throws if the text is not well-formed XML.
        /// </summary>
        public bool IsOutputFormatted { get; set; }

        /// <summary>
        /// A single type gets a fresh registry, so nothing registered in an earlier call carries
        /// over. With one Type argument this overload is chosen over the params one.
        /// </summary>
        public string Serialize(Type obj)
        {
            var unformatted = Serialize(obj, true, new Hashtable());
            
            if (this.IsOutputFormatted)
            {
                return XDocument.Parse(unformatted).ToString();
            }

            return unformatted;
        }

        /// <summary>
        /// Returns an empty string for null and primitive types. A collection type is described by
        /// its element type, taken from its own generic argument, an array's element type or else
        /// from its base type's, so List&lt;Order&gt; is described as Order.
        /// </summary>
        private string Serialize(Type obj, bool includeRootschema, Hashtable registeredTypes)
        {
            if (obj == null)
            {
                return "";
            }

            if (TypeCache.IsPrimiviteType(obj, true))
            {
                return "";
            }

            // Basic support for serializing collections.
            if (TypeCache.IsCollectionType(obj))
            {
                var generics = obj.GetGenericArguments();
                Type genericType = null;

                if (generics.Length > 1)
                {
                    throw new Exception("Unable to serialize lists containing multiple generic types");
                }
                else if (generics.Length > 0)
                {
                    genericType = generics.First();
                }

                if (genericType == null)
                {
                    // For a collection with no generic arguments of its own, an array gives its
                    // element type and any other collection gives the first generic argument of
                    // its base type. A class deriving from List<Order> therefore gives Order.
                    genericType = obj.IsArray ? obj.GetElementType() : obj.BaseType.GetGenericArguments().FirstOrDefault();
                }

                if (genericType == null)
                {
                    throw new Exception("Could not determine what type is being evaluated for associated array.");
                }

                obj = genericType;
            }

            var returnValue = new StringBuilder();

            if (includeRootschema)
            {
                // Only this overload's top-level callers ask for the root. The complex-list branch
                // below passes false and gets bare definitions that it splices into an existing
                // schema.
                returnValue.Append(@"<xs:schema elementFormDefault=""qualified"" xmlns:xs=""http://www.w3.org/2001/XMLSchema"">");
            }

            // returnValue doubles as the tracker. Shared definitions found while walking obj are
            // appended to it first, and obj's own element and complexType follow them.
            returnValue.Append(Serialize(obj, registeredTypes, returnValue));

            if (includeRootschema)
            {
                returnValue.Append("</xs:schema>");
            }

            return returnValue.ToString().Replace("\"", "\"");
        }

        /// <summary>
        /// Writes several types into one schema sharing one registry, so a type used by more than
        /// one of them is defined once. Null or empty input gives an empty string, and so does a
        /// null or primitive entry anywhere in the list, even after earlier types were written.
        /// </summary>
        public string Serialize(params Type[] types)
        {
            if (types == null || types.Length == 0)
            {
                return "";
            }

            var returnValue = new StringBuilder();
            var registeredTypes = new Hashtable();

            returnValue.Append("<xs:schema elementFormDefault=\"qualified\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">");

            foreach (var obj in types)
            {
                if (obj == null)
                {
                    return "";
                }

                if (TypeCache.IsPrimiviteType(obj, true))
                {
                    return "";
                }

                // Basic support for serializing collections.
                if (TypeCache.IsCollectionType(obj))
                {
                    var generics = obj.GetGenericArguments();
                    Type genericType = null;

                    if (generics.Length > 1)
                    {
                        throw new Exception("Unable to serialize lists containing multiple generic types");
                    }
                    else if (generics.Length > 0)
                    {
                        genericType = generics.First();
                    }

                    if (genericType == null)
                    {
                        genericType = obj.IsArray ? obj.GetElementType() : obj.BaseType.GetGenericArguments().FirstOrDefault();
                    }


                    if (genericType == null)
                    {
                        throw new Exception("Could not determine what type is being evaluated for associated array.");
                    }

                    returnValue.Append(Serialize(genericType, registeredTypes, returnValue));
                }
                else
                {
                    returnValue.Append(Serialize(obj, registeredTypes, returnValue));
                }
            }

            returnValue.Append("</xs:schema>");

            var returnStr = returnValue.ToString().Replace("\"", "\"");

            if (IsOutputFormatted)
            {
                return XDocument.Parse(returnStr).ToString();
            }

            return returnStr;
        }

        /// <summary>
        /// Writes obj as a global nillable element plus a complexType of the same name, with one
        /// optional element per public property, and returns that text. It returns an empty string
        /// when obj is already registered or carries XmlIgnoreAttribute. Shared definitions are
        /// appended to tracker as they are found, each guarded by the registry so it is written
        /// only once.
        /// </summary>
        private string Serialize(Type obj, Hashtable registeredTypes, StringBuilder tracker)
        {
            if (registeredTypes != null && registeredTypes[obj] != null)
            {
                return "";
            }

            var cachedItem = TypeCache.CacheType(obj);
            var nameAttribute = TypeCache.GetAttribute<XmlNameAttribute>(cachedItem.Target);
            var ignoreRootAttribute = TypeCache.GetAttribute<XmlIgnoreAttribute>(cachedItem.Target);

            if (ignoreRootAttribute != null)
            {
                return "";
            }

            var targetNamespace = "http://tempuri.org";
            var className = obj.Name;

            if (obj.FullName.Contains("<>f__AnonymousType"))
            {
                // Anonymous types get "Anonymous" plus a new 32-digit hex Guid, so their name
                // differs on every call. An XmlName still overrides it.
                className = "Anonymous" + Guid.NewGuid().ToString("N");
            }

            if (nameAttribute != null)
            {
                if (!string.IsNullOrEmpty(nameAttribute.TargetNamespace))
                {
                    targetNamespace = nameAttribute.TargetNamespace.TrimEnd('/', '\\');
                }

                if (!string.IsNullOrEmpty(nameAttribute.Name))
                {
                    className = nameAttribute.Name;
                    targetNamespace = targetNamespace + "/" + nameAttribute.Name + ".xsd";
                }
            }
            else
            {
                targetNamespace = targetNamespace + "/" + cachedItem.Target.Name + ".xsd";
            }

            // obj is registered before its properties are walked. A property leading back to it,
            // as in a class Node with a property Next of type Node, then finds Node registered,
            // gets an empty string from the nested call and uses the registered name as its type.
            if (!registeredTypes.ContainsKey(cachedItem.Target))
            {
                registeredTypes.Add(cachedItem.Target, className);
            }
            else
            {
                return string.Empty;
            }

            var builder = new StringBuilder();

            // The element and the complexType share className, which is also the name stored in
            // the registry.
            builder.Append("<xs:element name=\"").Append(className).Append("\" nillable=\"true\" type=\"").Append(className).Append("\" />");            
            builder.Append("<xs:complexType name=\"").Append(className).Append("\"><xs:sequence>");

            // Type.GetProperties() returns every public property, static ones included.
            foreach (var propertyInfo in cachedItem.Target.GetProperties())
            {
                // Reset for each property, because the variable is reused for the property-level
                // ignore check.
                ignoreRootAttribute = null;

                // Do not process properties with the xml ignore attribute.
                foreach (var attribute in propertyInfo.GetCustomAttributes(true))
                {
                    if (attribute is XmlIgnoreAttribute)
                    {
                        ignoreRootAttribute = attribute as XmlIgnoreAttribute;
                        break;
                    }
                }

                if (ignoreRootAttribute != null)
                {
                    continue;
                }

                // The element name comes from an XmlName on the property's type, not on the
                // property. Every property whose type has an XmlName with Name "Addr" is therefore
                // named Addr.
                var propNameAttribute = TypeCache.GetAttribute<XmlNameAttribute>(propertyInfo.PropertyType);
                var propName = propertyInfo.Name;

                if (propNameAttribute != null && !string.IsNullOrEmpty(propNameAttribute.Name))
                {
                    propName = propNameAttribute.Name;
                }

                // Is this an enum? A nullable enum is described by its enum type.
                var enumType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;

                if (enumType.IsEnum)
                {
                    // Each enum type's simple type is written once, under the enum's name, the
                    // first time a property of that type is seen.
                    if (!registeredTypes.ContainsKey(enumType))
                    {
                        // Inserting at tracker.Length appends to the shared builder, so the enum's
                        // element and simpleType land at schema level rather than inside the open
                        // complexType.
                        tracker.Insert(tracker.Length, this.GetEnumXsdXmlComplexType(enumType, enumType.Name, enumType.Name));
                        registeredTypes.Add(enumType, enumType.Name);
                    }

                    // GetTypeName unwraps a nullable enum, so a Color? property refers to the
                    // Color simple type. It has no xs: prefix because this schema defines it.
                    builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\" type=\"").Append(GetTypeName(propertyInfo.PropertyType)).Append("\" />");
                }
                else if (propertyInfo.PropertyType.FullName == typeof(Guid).FullName)
                {
                    if (!registeredTypes.ContainsKey(typeof(Guid)))
                    {
                        // The guid simple type is keyed by typeof(Guid) and written at most once
                        // per registry; char below works the same way.
                        tracker.Insert(tracker.Length, GetGuidComplexType(this.GuidRestrictionPattern));
                        registeredTypes.Add(typeof(Guid), "guid");
                    }

                    builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\" type=\"guid\" />");
                }
                else if (propertyInfo.PropertyType.FullName == typeof(char).FullName)
                {
                    if (!registeredTypes.ContainsKey(typeof(char)))
                    {
                        tracker.Insert(tracker.Length, this.GetCharComplexType());
                        registeredTypes.Add(typeof(char), "char");
                    }

                    builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\" type=\"char\" />");
                }
                else if (TypeCache.IsPrimiviteType(propertyInfo.PropertyType, true))
                {
                    // For example, int? gives type "xs:integer" with nillable, while DateTime
                    // gives "xs:dateTime" without it.
                    var primType = propertyInfo.PropertyType;

                    builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\" ");

                    if (TypeCache.IsNullableType(propertyInfo.PropertyType))
                    {
                        primType = primType.GetGenericArguments()[0];
                        builder.Append("nillable=\"true\" ");
                    }
                    else if (propertyInfo.PropertyType.FullName == typeof(string).FullName)
                    {
                        // strings are always nullable
                        builder.Append("nillable=\"true\" ");
                    }

                    builder.Append("type=\"xs:").Append(GetTypeName(primType)).Append("\" />");
                }
                else if (TypeCache.IsCollectionType(propertyInfo.PropertyType))
                {
                    // The item type is an array's element type or the collection's single generic
                    // argument. A collection with none, or with several, throws ArgumentException.
                    Type listType = null;
                    var generics = propertyInfo.PropertyType.GetGenericArguments();
                    
                    if (propertyInfo.PropertyType.IsArray)
                    {
                        listType = propertyInfo.PropertyType.GetElementType();
                    } 
                    else if (generics != null && generics.Length == 1)
                    {
                        listType = generics[0];
                    }
                    else
                    {
                        if (generics.Length > 1)
                        {
                            throw new ArgumentException("Unable to serialize type " + propertyInfo.PropertyType.FullName + " because this collection contains multiple generic parameters.  Only one generic parameter for a collection is legal.");
                        }

                        throw new ArgumentException("Unable to serialize type " + propertyInfo.PropertyType.FullName);
                    }

                    // List<int> and int[] both give ArrayOfInt32.
                    var rootName = "ArrayOf" + listType.Name;

                    // For enum items the enum's simple type is written first, then an ArrayOf
                    // complexType whose repeating items are named and typed after the enum.
                    if (listType.IsEnum)
                    {
                        if (!registeredTypes.ContainsKey(listType))
                        {
                            tracker.Insert(tracker.Length, GetEnumXsdXmlComplexType(listType, listType.Name, listType.Name));
                            registeredTypes.Add(listType, listType.Name);
                        }

                        if (!registeredTypes.ContainsKey(propertyInfo.PropertyType))
                        {
                            tracker.Insert(tracker.Length, GetBasicComplexType(rootName, listType.Name, listType.Name, true));
                            registeredTypes.Add(propertyInfo.PropertyType, rootName);
                        }

                        builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\"").Append(" nillable=\"true\"").Append(" type=\"").Append(rootName).Append("\" />");             
                    }
                    else if (listType.FullName == typeof(Guid).FullName)
                    {
                        if (!registeredTypes.ContainsKey(typeof(Guid)))
                        {
                            tracker.Insert(tracker.Length, GetGuidComplexType(this.GuidRestrictionPattern));
                            registeredTypes.Add(typeof(Guid), "guid");
                        }

                        if (!registeredTypes.ContainsKey(propertyInfo.PropertyType))
                        {
                            tracker.Insert(tracker.Length, GetBasicComplexType(rootName, rootName, "guid", true));
                            registeredTypes.Add(propertyInfo.PropertyType, rootName);
                        }

                        builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\" nillable=\"true\" type=\"").Append(rootName).Append("\" />");
                    }
                    else if (listType.FullName == typeof(char).FullName)
                    {
                        if (!registeredTypes.ContainsKey(typeof(char)))
                        {
                            tracker.Insert(tracker.Length, GetCharComplexType());

                            registeredTypes.Add(typeof(char), "char");
                        }

                        if (!registeredTypes.ContainsKey(propertyInfo.PropertyType))
                        {
                            tracker.Insert(tracker.Length, GetBasicComplexType(rootName, rootName, "char", true));
                            registeredTypes.Add(propertyInfo.PropertyType, rootName);
                        }

                        builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\" nillable=\"true\" type=\"").Append(rootName).Append("\" />");                       
                    }
                    else if (TypeCache.IsPrimiviteType(listType, true))
                    {
                        // Primitive lists are checked by name rather than by type, so List<int>
                        // and int[], both named ArrayOfInt32, share one definition. Items are
                        // named after the CLR type, such as Int32, which is how XmlSerializer
                        // names primitive collection items. They are typed from XsdTypeMapping,
                        // such as xs:integer, and an unmapped type keeps its bare CLR name.
                        if (!registeredTypes.ContainsValue(rootName))
                        {
                            var listValue = listType.Name;

                            if (XsdTypeMapping.ContainsKey(listType))
                            {
                                listValue = "xs:" + XsdTypeMapping[listType];
                            }

                            tracker.Insert(tracker.Length, GetBasicComplexType(rootName, listType.Name, listValue, true));
                            registeredTypes.Add(propertyInfo.PropertyType, rootName);                     
                        }

                        builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\" nillable=\"true\" type=\"").Append(rootName).Append("\" />");
                    }
                    else
                    {
                        // Collections whose items are themselves collections are refused.
                        if (TypeCache.IsCollectionType(listType))
                        {
                            throw new Exception("You may not have arrays of arrays.");
                        }
                        else
                        {
                            if (!registeredTypes.ContainsKey(propertyInfo.PropertyType))
                            {
                                // The ArrayOf type goes to the tracker. The item type's own
                                // definitions are built by a nested call without the schema root
                                // and go to the front of builder, landing before this type's
                                // element rather than inside its open sequence. If the item type
                                // is already registered, that nested call returns an empty string.
                                tracker.Insert(tracker.Length, GetBasicComplexType(rootName, listType.Name, listType.Name, true));                              
                                
                                builder.Insert(0, this.Serialize(listType, false, registeredTypes));
                                registeredTypes.Add(propertyInfo.PropertyType, rootName);
                            }

                            builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propName).Append("\" nillable=\"true\" type=\"").Append(rootName).Append("\" />");
                        }
                    }
                }
                else
                {
                    // tracker.Length is read before the nested call runs, so the nested type's
                    // definition is inserted ahead of any shared definitions that call appended
                    // while walking it. The element's type is then read back from the registry,
                    // giving the name the nested type was registered under, such as its XmlName.
                    // The element itself keeps the property's own name.
                    tracker.Insert(tracker.Length, this.Serialize(propertyInfo.PropertyType, registeredTypes, tracker));
                    builder.Append("<xs:element minOccurs=\"0\" maxOccurs=\"1\" name=\"").Append(propertyInfo.Name).Append("\" nillable=\"true\" type=\"").Append((registeredTypes[propertyInfo.PropertyType] as string)).Append("\" />");
                }
            }

            builder.Append("</xs:sequence></xs:complexType>");

            return builder.ToString();
        }

        /// <summary>
        /// Declares a global element and a simpleType, both under name, that restrict xs:string to
        /// the enum's member names as ToString gives them. These are the names XmlSerializer writes
        /// with ToString and reads back with Enum.Parse.
        /// </summary>
        private string GetEnumXsdXmlComplexType(Type enumType, string name, string type)
        {
            if (!enumType.IsEnum)
            {
                throw new Exception("Cannot get XSD Xml from non enum type via this method.");
            }

            var builder = new StringBuilder();

            builder.Append("<xs:element name=\"").Append(name).Append("\" type=\"").Append(type).Append("\" />");
            builder.Append("<xs:simpleType name=\"").Append(name).Append("\" >");
            builder.Append("<xs:restriction base=\"xs:string\">");

            foreach (var enumVal in Enum.GetValues(enumType))
            {
                builder.Append("<xs:enumeration value=\"").Append(enumVal.ToString()).Append("\" />");
            }

            builder.Append("</xs:restriction></xs:simpleType>");

            return builder.ToString();
        }

        /// <summary>
        /// A simple type named guid that limits strings to guidPattern.
        /// </summary>
        private string GetGuidComplexType(string guidPattern)
        {
            var builder = new StringBuilder();
            builder.Append("<xs:simpleType name=\"").Append("guid").Append("\">");
            builder.Append("<xs:restriction base=\"xs:string\">");
            builder.Append("<xs:pattern value=\"").Append(guidPattern).Append("\" />");
            builder.Append("</xs:restriction>");
            builder.Append("</xs:simpleType>");

            return builder.ToString();
        }

        /// <summary>
        /// A simple type named char: a string of exactly one character.
        /// </summary>
        private string GetCharComplexType()
        {
            const string CharLength = "1";
            var builder = new StringBuilder();

            builder.Append("<xs:simpleType name=\"").Append("char").Append("\">");
            builder.Append("<xs:restriction base=\"xs:string\">");

            builder.Append("<xs:length value=\"").Append(CharLength).Append("\" />");

            builder.Append("</xs:restriction>");
            builder.Append("</xs:simpleType>");

            return builder.ToString();
        }

        /// <summary>
        /// A complexType named rootName holding a sequence of one optional element with the given
        /// name and type. isArray lets that element repeat without limit, and every call in this
        /// class passes true.
        /// </summary>
        private string GetBasicComplexType(string rootName, string name, string type, bool isArray)
        {
            var builder = new StringBuilder();

            builder.Append("<xs:complexType name=\"").Append(rootName).Append("\">");
            builder.Append("<xs:sequence>");
            builder.Append("<xs:element minOccurs=\"0\"").Append(isArray ? " maxOccurs=\"unbounded\" " : " maxOccurs=\"1\" ").Append("name=\"").Append(name).Append("\" type=\"").Append(type).Append("\" />");
            builder.Append("</xs:sequence>");
            builder.Append("</xs:complexType>");

            return builder.ToString();
        }

        /// <summary>
        /// int? gives "integer", a nullable enum Color? gives "Color", and an unmapped type such as
        /// Guid gives "Guid".
        /// </summary>
        public static string GetTypeName(Type type)
        {
            if (TypeCache.IsNullableType(type))
            {
                type = type.GetGenericArguments()[0];
            }

            if (XsdTypeMapping.ContainsKey(type))
            {
                return XsdTypeMapping[type];
            }

            return type.Name;
        }
    }
}
