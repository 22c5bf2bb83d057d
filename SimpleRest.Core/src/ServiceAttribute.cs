/*
 * Marks a service class with a root path and an optional major and minor version. From these it
 * derives a Version object, a version string and a versioned root such as "v2.1/orders". All
 * fields are readonly and are set only through the constructor chain, where each overload
 * delegates to a shorter one and adds one value. Version is computed on first access and cached.
 */
using System;

namespace SimpleRest.Core
{
    /// <summary>
    /// ServiceAttribute
    /// </summary>
    public class ServiceAttribute : Attribute
    {
        /// <summary>
        /// MajorVersion
        /// </summary>
        public readonly int? MajorVersion;
        /// <summary>
        /// MinorVersion
        /// </summary>
        public readonly int? MinorVersion;
        /// <summary>
        /// ServiceRoot
        /// </summary>
        public readonly string ServiceRoot;
        /// <summary>
        /// IgnoreVersionPrefix
        /// </summary>
        public readonly bool IgnoreVersionPrefix;
        /// <summary>
        /// Filled on the first read of Version; it cannot go stale, because the values it is
        /// derived from are readonly.
        /// </summary>
        private Version _version;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceRoot"></param>
        public ServiceAttribute(string serviceRoot)
        {
            // ServiceRoot may be null; GetVersionServiceRoot turns null into an empty string when
            // the root has no version or carries a "v" prefix.
            ServiceRoot = serviceRoot;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceRoot"></param>
        /// <param name="majorVersion"></param>
        public ServiceAttribute(string serviceRoot, int majorVersion)
            : this(serviceRoot)
        {
            MajorVersion = majorVersion;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceRoot"></param>
        /// <param name="majorVersion"></param>
        /// <param name="ignoreVersionPrefix"></param>
        public ServiceAttribute(string serviceRoot, int majorVersion, bool ignoreVersionPrefix)
            : this(serviceRoot, majorVersion)
        {
            IgnoreVersionPrefix = ignoreVersionPrefix;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceRoot"></param>
        /// <param name="majorVersion"></param>
        /// <param name="minorVersion"></param>
        public ServiceAttribute(string serviceRoot, int majorVersion, int minorVersion)
            : this(serviceRoot, majorVersion)
        {
            MinorVersion = minorVersion;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceRoot"></param>
        /// <param name="majorVersion"></param>
        /// <param name="minorVersion"></param>
        /// <param name="ignoreVersionPrefix"></param>
        public ServiceAttribute(string serviceRoot, int majorVersion, int minorVersion, bool ignoreVersionPrefix)
            : this(serviceRoot, majorVersion, minorVersion)
        {
            IgnoreVersionPrefix = ignoreVersionPrefix;
        }
        /// <summary>
        /// Version
        /// </summary>
        public Version Version
        {
            get
            {
                // After the first read, the cached value is returned.
                if (_version != null) return _version;

                // A missing part becomes 0: major 2 alone gives 2.0, and neither part gives 0.0.
                if (MajorVersion != null && MinorVersion != null) _version = new Version((int)MajorVersion, (int)MinorVersion);
                else if (MajorVersion == null && MinorVersion != null) _version = new Version(0, (int)MinorVersion);
                else if (MajorVersion != null && MinorVersion == null) _version = new Version((int)MajorVersion, 0);
                else _version = new Version(0, 0);

                return _version;
            }
        }
        /// <summary>
        /// GetVersion
        /// </summary>
        /// <returns></returns>
        public string GetVersion()
        {
            var tmpVersion = "";
            // Major 2 with minor 1 gives "2.1", major 2 alone gives "2", and no version gives an
            // empty string.
            if (MajorVersion != null) tmpVersion = MajorVersion.ToString();
            if (MinorVersion != null) tmpVersion = tmpVersion + "." + MinorVersion.ToString();

            return tmpVersion;
        }
        /// <summary>
        /// GetVersionServiceRoot
        /// </summary>
        /// <returns></returns>
        public string GetVersionServiceRoot()
        {
            var version = GetVersion();
            // Without any version the root is returned as is, so an unversioned service gets no
            // "v" prefix.
            if (String.IsNullOrEmpty(version)) return ServiceRoot == null ? "" : ServiceRoot;
            else
            {
                // With major 2, minor 1 and root "orders" this returns "v2.1/orders"; when
                // IgnoreVersionPrefix is set, the root is returned unchanged and the version is
                // left out of the path.
                if (!IgnoreVersionPrefix) return "v" + version + "/" + (ServiceRoot == null ? "" : ServiceRoot);
                else return ServiceRoot;
            }
        }
    }
}
