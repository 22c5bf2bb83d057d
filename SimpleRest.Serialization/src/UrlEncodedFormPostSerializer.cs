/*
 * Builds an object of a given type from form fields held in a name-to-string dictionary. Each
 * public property is matched to a field with the same name, and the field's string is converted
 * with Convert.ChangeType. Only properties whose type is in TypeCache.PrimitiveTypes are filled.
 * CanDeserialize reports whether every public property of a type has such a type, so callers can
 * check a type before passing it. Matched fields are removed from the dictionary passed in, so the
 * caller's dictionary changes.
 */
using System;
using System.Collections.Generic;
using SimpleRest.Serialization.Attributes;
using System.Collections;
using System.Reflection;

namespace SimpleRest.Serialization
{
    public class UrlEncodedFormPostSerializer
    {
        public object DeSerialize(Type type, Dictionary<string, string> formData)
        {
            return this.DeSerializeImpl(type, formData);
        }

        public T DeSerialize<T>(Dictionary<string, string> formData)
        {
            return (T) Convert.ChangeType(this.DeSerialize(typeof(T), formData), typeof(T));
        }

        private object DeSerializeImpl(Type type, Dictionary<string, string> values)
        {
            var obj = Activator.CreateInstance(type);
            var props = type.GetProperties();
            foreach (PropertyInfo prop in props)
            {
                // The list holds exact types, so a nullable int or an enum property is not in it
                // and goes on to the later branches.
                if (TypeCache.PrimitiveTypes.Contains(prop.PropertyType))
                {
                    // Names are matched by the dictionary's own comparer, which is case-sensitive
                    // unless the caller built the dictionary with another one.
                    if (prop.CanWrite && values.ContainsKey(prop.Name))
                    {
                        string fieldValue = values[prop.Name];
                        if (fieldValue != null)
                        {
                            // Convert.ChangeType parses with the current culture, so "1.5" fills a
                            // double only where '.' is the decimal separator, and a string that
                            // does not parse throws.
                            prop.SetValue(obj, Convert.ChangeType(fieldValue, prop.PropertyType), null);
                            // Each field is used once, and only unmatched fields are left in the
                            // caller's dictionary.
                            values.Remove(prop.Name);
                        }
                    }
                    // Fields that are missing or null leave the property at its default value, and
                    // a property without a setter is left as it is.
                    continue;
                }
                else if (prop.PropertyType.GetInterface(typeof(IEnumerable).FullName) != null)
                {
                    if (prop.PropertyType.GetInterface(typeof(IList).FullName) == null)
                    {
                        throw new NotSupportedException("Can only serialize collections that extend System.Collections.IList.");
                    }

                    throw new NotImplementedException();
                }

                throw new NotImplementedException();
            }

            return obj;
        }

        public bool CanDeserialize(Type type)
        {
            // For now be conservative and look at each property.
            var props = type.GetProperties();
            // A type with no public properties passes this check.
            foreach (PropertyInfo prop in props)
            {
                if (!TypeCache.PrimitiveTypes.Contains(prop.PropertyType))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
