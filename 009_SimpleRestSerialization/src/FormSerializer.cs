using System;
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
        /// This passes the Type object itself, so it serializes the properties of System.Type
        /// rather than those of an instance of T.
        /// </summary>
        public string Serialize<T>()
        {
            return this.Serialize(typeof(T));
        }

        /// <summary>
        /// Writes public properties as name=value pairs joined by '&amp;', with no URL encoding.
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
                    sb.Append(prop.Name).Append("=").Append(Convert.ToString(value)).Append("&");
                }
                else
                {
                    // Nested objects are flattened inline using their own property names, with no
                    // prefix, so names can collide.
                    sb.Append(this.Serialize(value));
                }
            }

            // Removes the trailing '&' left after the last pair.
            return sb.ToString().TrimEnd(new char[] { '&' });
        }
    }
}
