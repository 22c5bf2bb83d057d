using System;

namespace SimpleRest.Core.Exceptions
{
    /// <summary>
    /// ObjectActivationException
    /// </summary>
    public class ObjectActivationException : ApplicationException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="innerexception"></param>
        public ObjectActivationException(Exception innerexception = null)
            : base("Unable to create an instance of the service associated to the request.", innerexception)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="innerException"></param>
        public ObjectActivationException(Type serviceType, Exception innerException = null)
            : base("Unable to create an instance of " + serviceType.FullName + " associated to the request.", innerException) { }
    }
}
