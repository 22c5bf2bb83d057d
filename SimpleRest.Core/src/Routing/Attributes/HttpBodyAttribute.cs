using System;

namespace SimpleRest.Core
{
    /// <summary>
    /// When added to a method parameter, its value will be deserialized from the request body.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class HttpBodyAttribute : System.Attribute
    {
    }
}
