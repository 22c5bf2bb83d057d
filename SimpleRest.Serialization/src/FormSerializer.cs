using System;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Linq;
using System.Text;

namespace SimpleRest.Serialization
{
    /// <summary>
    /// This should be only be used for serialzing objects for client programs.
    /// </summary>
    public class FormSerializer
    {
        public FormSerializer()
        {
        }

        /// <summary>
        /// Serializes a new instance of T, so each property gives its default value.
        /// </summary>
        public string Serialize<T>()
        {
            return this.Serialize(Activator.CreateInstance<T>());
        }

        /// <summary>
        /// Writes public properties as name=value pairs joined by '&amp;', with each value URL-encoded.
        /// </summary>
        public string Serialize(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            Type type = obj.GetType();
            var properties = type.GetProperties();
            object value;

            foreach (var prop in properties)
            {
                value = prop.GetValue(obj, null);

                if (TypeCache.IsPrimiviteType(prop.PropertyType, true))
                {
                    sb.Append(prop.Name).Append("=").Append(WebUtility.UrlEncode(Convert.ToString(value))).Append("&");
                }
                else if (value is IEnumerable)
                {
                    // A collection gives one pair per item under the property's name; an item that
                    // is an object is flattened like a nested object.
                    foreach (var item in (IEnumerable)value)
                    {
                        var pairs = item == null || TypeCache.IsPrimiviteType(item.GetType(), true) ? prop.Name + "=" + WebUtility.UrlEncode(Convert.ToString(item)) : this.Serialize(item);
                        sb.Append(pairs).Append(pairs.Length > 0 ? "&" : "");
                    }
                }
                else
                {
                    // Nested objects are flattened inline using their own property names, with no
                    // prefix, so names can collide. Their pairs are followed by a separator.
                    var nested = this.Serialize(value);
                    sb.Append(nested).Append(nested.Length > 0 ? "&" : "");
                }
            }

            // Removes the trailing '&' left after the last pair.
            return sb.ToString().TrimEnd(new char[] { '&' });
        }
    }
}
