using System;
using System.Linq;
using System.Collections;
using System.Reflection;
using SimpleRest.Serialization.Attributes.Annotations;

using System.Collections.Generic;

namespace SimpleRest.Serialization
{
    /// <summary>
    /// A process-wide reflection cache keyed by Type in a Hashtable; entries are added and read
    /// under one lock, so no thread sees an entry another thread is still filling.
    /// </summary>
    public static class TypeCache
    {
        public static readonly List<Type> PrimitiveTypes;
        static TypeCache()
        {
            List<Type> primitives = new List<Type>();
            primitives.Add(typeof(short));
            primitives.Add(typeof(int));
            primitives.Add(typeof(long));
            primitives.Add(typeof(double));
            primitives.Add(typeof(float));
            primitives.Add(typeof(char));
            primitives.Add(typeof(Guid));
            primitives.Add(typeof(string));
            primitives.Add(typeof(byte));
            primitives.Add(typeof(ushort));
            primitives.Add(typeof(uint));
            primitives.Add(typeof(ulong));
            primitives.Add(typeof(DateTime));
            primitives.Add(typeof(Boolean));
            primitives.Add(typeof(decimal));
            
            PrimitiveTypes = primitives;

            TypeCache.Items = new Hashtable();
        }

        private static Hashtable Items { get; set; }

        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Builds a fixed sample value for a primitive or a nullable primitive, mostly using each
        /// type's MaxValue.
        /// </summary>
        public static object GetPrimitiveSampleObject(Type primitiveType)
        {
            if (!IsPrimiviteType(primitiveType))
            {
                throw new Exception("A primitive type must be supplied.");
            }

            object obj = null;

            // Convert this into the base nullable type.
            bool isNullable = IsNullableType(primitiveType);

            if (isNullable)
            {
                // Nullable<T> is reduced to T so that the comparisons below can match it.
                primitiveType = primitiveType.GetGenericArguments()[0];
            }

            if (primitiveType.FullName == typeof(short).FullName)
            {
                obj = Int16.MaxValue;
            }
            else if (primitiveType.FullName == typeof(int).FullName)
            {
                obj = Int32.MaxValue;
            }
            else if (primitiveType.FullName == typeof(long).FullName)
            {
                obj = Int64.MaxValue;
            }
            else if (primitiveType.FullName == typeof(double).FullName)
            {
                obj = double.MaxValue;
            }
            else if (primitiveType.FullName == typeof(float).FullName)
            {
                obj = float.MaxValue;
            }
            else if (primitiveType.FullName == typeof(char).FullName)
            {
                obj = (char)65;
            }
            else if (primitiveType.FullName == typeof(Guid).FullName)
            {
                // Guid and DateTime samples differ on every call.
                obj = Guid.NewGuid();
            }
            else if (primitiveType.FullName == typeof(string).FullName)
            {
                obj = "String Value";
            }
            else if (primitiveType.FullName == typeof(byte).FullName)
            {
                obj = byte.MaxValue;
            }
            else if (primitiveType.FullName == typeof(ushort).FullName)
            {
                obj = UInt16.MaxValue;
            }
            else if (primitiveType.FullName == typeof(uint).FullName)
            {
                obj = UInt32.MaxValue;
            }
            else if (primitiveType.FullName == typeof(ulong).FullName)
            {
                obj = UInt64.MaxValue;
            }
            else if (primitiveType.FullName == typeof(DateTime).FullName)
            {
                obj = DateTime.Now;
            }
            else if (primitiveType.FullName == typeof(Boolean).FullName)
            {
                obj = false;
            }
            else if (primitiveType.FullName == typeof(decimal).FullName)
            {
                obj = decimal.MaxValue;
            }
            else if (primitiveType.IsEnum)
            {
                // Enums count as primitive; the sample is the first declared value.
                obj = Enum.GetValues(primitiveType).GetValue(0);
            }
            else
            {
                throw new Exception("Primitive type not supported.");
            }

            if (isNullable && obj != null)
            {
                // The created instance is replaced straight away, so the boxed underlying value is
                // returned.
                object newObj = Activator.CreateInstance(primitiveType);
                newObj = obj;

                return newObj;
            }

            return obj;
        }

        /// <summary>
        /// Builds a sample object, recursing into properties and adding one element to each generic
        /// collection or array. parents holds the types being built further up, for which null is
        /// given instead.
        /// </summary>
        public static object GetHydratedSampleObject(Type type, HashSet<Type> parents = null)
        {
            if (IsPrimiviteType(type)) 
            {
                return TypeCache.GetPrimitiveSampleObject(type);
            }

            object obj;
            Type[] typeArgs;
            MethodInfo method;
            Type methodTypeParameter;

            if (IsCollectionType(type))
            {
                // If it's a collection, then just insert a dummy object. An array is created with
                // room for that one item.
                obj = type.IsArray ? Array.CreateInstance(type.GetElementType(), 1) : Activator.CreateInstance(type);
                // A class derived from List<T> has no generic arguments of its own, so the base
                // type is checked one level up.
                typeArgs = type.GetGenericArguments();

                if (typeArgs == null || typeArgs.Length == 0)
                {
                    if (type.BaseType != null)
                    {
                        typeArgs = type.BaseType.GetGenericArguments();
                    }
                }

                if (typeArgs != null && typeArgs.Length > 0)
                {
                    // First, let's find a way to add the item to the base.
                    method = type.GetMethod("Add");
                    methodTypeParameter = typeArgs.First();

                    if (TypeCache.IsPrimiviteType(methodTypeParameter))
                    {
                        method.Invoke(obj, new object[1] { TypeCache.GetPrimitiveSampleObject(methodTypeParameter) });
                    }
                    else
                    {
                        method.Invoke(obj, new object[1] { TypeCache.GetHydratedSampleObject(methodTypeParameter, parents) });
                    }
                }

                if (type.IsArray)
                {
                    ((Array)obj).SetValue(TypeCache.GetHydratedSampleObject(type.GetElementType(), parents), 0);
                }

                return obj;
            }

            // Needs a public parameterless constructor. A type already being built further up,
            // such as the type of a parent link, is left null so that the recursion ends.
            if (parents != null && parents.Contains(type))
            {
                return null;
            }

            parents = new HashSet<Type>(parents ?? new HashSet<Type>()) { type };
            obj = Activator.CreateInstance(type);
            var properties = TypeCache.GetProperties(type);

            foreach (var propertyInfo in properties)
            {
                // Get-only properties and indexers cannot be set, so they are skipped.
                if (!propertyInfo.CanWrite || propertyInfo.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                if (TypeCache.IsPrimiviteType(propertyInfo.PropertyType))
                {
                    propertyInfo.SetValue(obj, TypeCache.GetPrimitiveSampleObject(propertyInfo.PropertyType), null);
                }
                else
                {
                    propertyInfo.SetValue(obj, TypeCache.GetHydratedSampleObject(propertyInfo.PropertyType, parents), null);
                }
            }

            return obj;
        }

        /// <summary>
        /// Property lookup ignores case because the keys are stored lowercased.
        /// </summary>
        public static PropertyInfo GetTypeProperty(Type type, string propertyName)
        {
            TypeCacheItem item = null;

            lock (SyncRoot)
            {
                if (TypeCache.Items.ContainsKey(type))
                {
                    item = TypeCache.Items[type] as TypeCacheItem;
                }
                else
                {
                    item = CacheType(type);
                }
            }

            return item.AssociatedProperties[propertyName.ToLower()] as PropertyInfo;
        }

        public static TypeCacheItem CacheType(Type type)
        {
            lock (SyncRoot)
            {
                if (TypeCache.Items.ContainsKey(type))
                {
                    return TypeCache.Items[type] as TypeCacheItem;
                }

                TypeCacheItem item = new TypeCacheItem();
                // The item is registered before it is filled in, so recursive calls see it as already
                // cached; other threads wait for the lock and see it filled.
                Items.Add(type, item);

                try
                {
                    item.IsCollection = TypeCache.IsCollectionType(type);
                    item.IsPrimitive = TypeCache.IsPrimiviteType(type);
                    item.Target = type;
                    item.AssociatedProperties = new Hashtable();
                    item.AssociatedAttributes = new Hashtable();

                    foreach (var property in type.GetProperties())
                    {
                        // Two properties that differ only in case make Add throw on the duplicate key.
                        item.AssociatedProperties.Add(property.Name.ToLower(), property);
                    }

                    foreach (var attr in type.GetCustomAttributes(true))
                    {
                        // Two attributes of the same type make Add throw on the duplicate key.
                        item.AssociatedAttributes.Add(attr.GetType(), attr);
                    }
                }
                catch
                {
                    // A type that cannot be cached is not left behind half filled.
                    Items.Remove(type);
                    throw;
                }

                return item;
            }
        }

        public static TypeCacheItem GetType(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            var type = obj.GetType();

            lock (SyncRoot)
            {
                if (!TypeCache.Items.ContainsKey(type))
                {
                    TypeCache.CacheType(type);
                }

                return TypeCache.Items[type] as TypeCacheItem;
            }
        }

        /// <summary>
        /// Throws if the target type is already cached.
        /// </summary>
        public static void Add(TypeCacheItem item)
        {
            lock (SyncRoot)
            {
                TypeCache.Items.Add(item.Target, item);
            }
        }

        public static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            TypeCacheItem item = null;

            lock (SyncRoot)
            {
                if (!TypeCache.Items.ContainsKey(type))
                {
                    item = CacheType(type);
                }
                else
                {
                    item = TypeCache.Items[type] as TypeCacheItem;
                }
            }

            return item.AssociatedProperties.Values.Cast<PropertyInfo>();
        }

        /// <summary>
        /// Determines whether or not the type specified is a nullable type or not.
        /// </summary>
        /// <param name="type">The type in question.</param>
        /// <returns>True if the type specifed is a nullable type.</returns>
        public static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public static Type GetNullableUnderlyingType(Type type)
        {
            if(!IsNullableType(type))
            {
                return null;
            }

            return type.GetGenericArguments()[0];
        }

        /// <summary>
        /// Determins whether or not the type specified is a primitive type.  It includes
        /// decimal, DateTime, string, and Guid as a primitive as well.
        /// </summary>
        /// <param name="type">The type to determine if a primitive type.</param>
        /// <param name="isNullableAPrimitive">Determins whether or not to consider a nullable type a primitive type.  If true, then a Nullable(Of Int32) would return true for this method.</param>
        /// <returns>True if the type specified is a primitive type.</returns>
        public static bool IsPrimiviteType(Type type, bool isNullableAPrimitive = true)
        {
            // Every query caches the type as a side effect.
            if (!TypeCache.Items.ContainsKey(type))
            {
                TypeCache.CacheType(type);
            }

            if (type.IsGenericType)
            {
                if (isNullableAPrimitive && type.GetGenericTypeDefinition() == typeof(Nullable<>)) 
                {
                    type = type.GetGenericArguments()[0];
                }
            }

            // Enums and the extra types in PrimitiveTypes, such as string, Guid, DateTime and
            // decimal, count as primitive.
            return type.IsPrimitive || PrimitiveTypes.Contains(type) || type.IsEnum;
        }

        /// <summary>
        /// Determines whether or not the type specified is a collection type.
        /// </summary>
        public static bool IsCollectionType(Type type)
        {
            if (!TypeCache.Items.ContainsKey(type))
            {
                TypeCache.CacheType(type);
            }

            if (type.IsArray)
            {
                return true;
            }

            // Any IEnumerable counts as a collection, including string, although callers test for
            // primitives first.
            Type enumerableType = type.GetInterface(typeof(IEnumerable).FullName);
            if (enumerableType != null)
            {
                Type[] typeArguments = type.GetGenericArguments();
                // A generic enumerable with two or more type arguments, such as Dictionary<K,V>,
                // throws here.
                if (typeArguments != null && typeArguments.Length > 1)
                {
                    throw new Exception("Cannot represent an array of more than one type.");
                }

                return true;
            }

            // For .NET classes derived from .NET collection classes.
            if (type.BaseType != null)
            {
                return IsCollectionType(type.BaseType);
            }

            return false;
        }

        /// <summary>
        /// Gets an attribute associated with a .NET type.
        /// </summary>
        public static T GetAttribute<T>(Type type) where T : Attribute
        {
            TypeCacheItem item = null;

            lock (SyncRoot)
            {
                if (!TypeCache.Items.ContainsKey(type))
                {
                    TypeCache.CacheType(type);
                }

                item = TypeCache.Items[type] as TypeCacheItem;
            }

            Type attributeType = typeof(T);

            if(item.AssociatedAttributes == null || !item.AssociatedAttributes.ContainsKey(attributeType))
            {
                return default(T);
            }

            // Convert.ChangeType is given an object that is already of type T, so it acts as a
            // cast.
            return (T)Convert.ChangeType(item.AssociatedAttributes[attributeType], attributeType);
        }

        /// <summary>
        /// Gives an array's element type; otherwise walks up the base types until it finds generic
        /// arguments, and a collection with none yields null.
        /// </summary>
        public static Type GetGenericArgumentForCollection(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            var generics = type.GetGenericArguments();
            if (generics.Length == 0 && type.BaseType != null)
            {
                return GetGenericArgumentForCollection(type.BaseType);
            }

            if (generics.Length > 1)
            {
                throw new Exception("Serializer will only allow for one generic type for collections.");
            }

            // This could be null if the the collection is not a generic type.
            if (generics.Length == 1)
            {
                return generics[0];
            }

            return null;
        }
    }

    public class TypeCacheItem
    {
        public Type Target { get; set; }

        public Hashtable AssociatedProperties { get; set; }

        public bool IsCollection { get; set; }

        public bool IsPrimitive { get; set; }

        public Hashtable AssociatedAttributes { get; set; }

        public override string ToString()
        {
            return this.Target.FullName;
        }

        /// <summary>
        /// Equals compares against a Type, not against another TypeCacheItem; the hash code keeps
        /// the reference-based default.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is Type) 
                && (obj as Type).FullName.Equals(this.Target.FullName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
