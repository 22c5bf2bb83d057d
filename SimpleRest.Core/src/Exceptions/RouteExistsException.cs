using System;

namespace SimpleRest.Core.Exceptions
{
    /// <summary>
    /// RouteExistsException
    /// </summary>
    public class RouteExistsException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RouteExistsException() { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public RouteExistsException(string message) : base(message) { }
    }
}
