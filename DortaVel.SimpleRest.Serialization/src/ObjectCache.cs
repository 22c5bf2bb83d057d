/*
 * Caches reflection facts per Type for the XML serializer: whether the type is a collection or
 * treated as primitive, its public properties keyed by lowercased name, and its custom attributes
 * keyed by attribute type. Every lookup fills a missing entry through CacheType on first use. The
 * static constructor sets up the primitive list and the table before any call.
 * GetGenericArgumentForCollection works from the Type alone and reads no cached state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DortaVel.SimpleRest.Serialization.Attributes;

namespace DortaVel.SimpleRest.Serialization
{
    /// <summary>
    /// Process-wide cache of per-type reflection results keyed by Type; entries are only ever
    /// added, and are added and read under one lock, so no thread sees an entry another thread
    /// is still filling.
    /// </summary>
    public static class ObjectCache
    {
		/// <summary>
		/// These count as primitive besides CLR primitives and enums. Object is listed, so an
		/// object-typed property is written as its ToString text.
		/// </summary>
		public static readonly List<Type> PrimitiveTypes;

		private static Hashtable Items;
		private static readonly object SyncRoot = new object();
		static ObjectCache()
		{
			List<Type> types = new List<Type>();
			types.Add(typeof(Int16));
			types.Add(typeof(int));
			types.Add(typeof(Int64));
			types.Add(typeof(double));
			types.Add(typeof(float));
			types.Add(typeof(char));
			types.Add(typeof(Guid));
			types.Add(typeof(string));
			types.Add(typeof(byte));
			types.Add(typeof(UInt16));
			types.Add(typeof(UInt32));
			types.Add(typeof(UInt64));
			types.Add(typeof(DateTime));
			types.Add(typeof(bool));
			types.Add(typeof(decimal));
			types.Add(typeof(Object));
			PrimitiveTypes = types;
			Items = new Hashtable();
		}

		public static PropertyInfo GetTypeProperty(Type type, string propertyName)
		{
			TypeCacheItem t = null;
			lock(SyncRoot)
			{
				if(Items.ContainsKey(type))
				{
					t = Items[type] as TypeCacheItem;
				}
				else t = CacheType(type);
			}

			// A name not found gives null, while a null propertyName throws.
			return t.AssociatedProperties[propertyName.ToLower()] as PropertyInfo;
		}

		public static TypeCacheItem CacheType(Type type)
		{
			// C# locks are re-entrant for one thread, so callers that already hold SyncRoot, such
			// as GetType, can call this.
			lock(SyncRoot)
			{
				if(Items.ContainsKey(type))
					return Items[type] as TypeCacheItem;

				TypeCacheItem item = new TypeCacheItem();
				// The entry is stored before it is filled, so the IsCollectionType and IsPrimiviteType
				// calls below, which call CacheType themselves, find it instead of recursing; other
				// threads wait for the lock and see it filled.
				Items.Add(type, item);
				try
				{
					item.IsCollection = IsCollectionType(type);
					item.IsPrimitive = IsPrimiviteType(type);
					item.Target = type;
					item.AssociatedProperties = new Hashtable();
					item.AssociatedAttributes = new Hashtable();
					// Only public properties are listed, so non-public ones are never written or
					// read by the serializer.
					foreach(PropertyInfo info in type.GetProperties())
					{
						// Two properties whose names differ only in case make Add throw, and the
						// catch removes the entry.
						item.AssociatedProperties.Add(info.Name.ToLower(), info);
					}
					foreach(object o in type.GetCustomAttributes(true))
					{
						// Two attributes of the same type on one class also make Add throw here.
						item.AssociatedAttributes.Add(o.GetType(), o);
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

		/// <summary>
		/// A null object gives null, which the collection serializer uses to write a null item as
		/// an empty element.
		/// </summary>
		public static TypeCacheItem GetType(object obj)
		{
			if(obj == null)
				return null;

			Type type = obj.GetType();
			lock(SyncRoot)
			{
				if(!Items.ContainsKey(type))
					CacheType(type);

				return Items[type] as TypeCacheItem;
			}
		}

		public static void Add(TypeCacheItem item)
		{
			lock(SyncRoot)
				Items.Add(item.Target, item);
		}

		public static IEnumerable<PropertyInfo> GetProperties(Type type)
		{
			TypeCacheItem info = null;
			lock(SyncRoot)
			{
				if(!Items.ContainsKey(type))
					info = CacheType(type);
				else info = Items[type] as TypeCacheItem;
			}
			return info.AssociatedProperties.Values.Cast<PropertyInfo>();
		}

		public static bool IsPrimiviteType(Type type)
		{
			if(!Items.ContainsKey(type))
				CacheType(type);
			// A nullable such as int? is neither a CLR primitive nor listed, so it counts as
			// complex.
			return (type.IsPrimitive || PrimitiveTypes.Contains(type) || type.IsEnum);
		}

		public static bool IsCollectionType(Type type)
		{
			if(!Items.ContainsKey(type))
				CacheType(type);

			if(type.IsArray)
				return true;

			// A string implements IEnumerable and so counts as a collection, which is why callers
			// also check IsPrimiviteType.
			Type enumerable = type.GetInterface(typeof(IEnumerable).FullName);
			if(enumerable != null)
			{
				Type[] generics = type.GetGenericArguments();
				// A Dictionary with two type arguments throws here, and so does CacheType for it.
				if(generics != null && generics.Length > 1)
					throw new Exception("Cannot represent an array of more than one type.");
				return true;
			}
			return false;
		}

		public static T GetAttribute<T>(Type type) where T : Attribute
		{
			TypeCacheItem item = null;
			lock(SyncRoot)
			{
				if(!Items.ContainsKey(type))
					CacheType(type);
				item = Items[type] as TypeCacheItem;
			}

			Type t = typeof(T);

			if(!item.AssociatedAttributes.ContainsKey(t))
				return default(T);

			// Keys are each attribute's own runtime type, so only an attribute of exactly type T
			// is found, not a subclass of T.
			return (T)Convert.ChangeType(item.AssociatedAttributes[t], t);
		}

		public static Type GetGenericArgumentForCollection(Type type)
		{			
			// An array gives its element type, so int[] yields Int32.
			if(type.IsArray)
				return type.GetElementType();

			Type[] generics = type.GetGenericArguments();
            if ((generics == null || generics.Length == 0) && type.BaseType != null)
            {
                // A non-generic class deriving from List<int> takes Int32 from its base. Reaching
                // object, which has no base type and no arguments, gives null.
                return GetGenericArgumentForCollection(type.BaseType);
            }
            else
            {
                if (generics.Length > 1)
                    throw new Exception("Serializer will only allow for one generic type for collections.");

                if (generics.Length == 1)
                    return generics[0];
                else return null;
            }
		}
    }
}
