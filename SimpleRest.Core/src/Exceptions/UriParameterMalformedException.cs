/*
 * Signals a URI parameter whose value does not fit its expected type, as HTTP 400 with a null
 * error code, naming the parameter in braces and the expected type's short Name.
 */
using System;
using System.Net;

namespace SimpleRest.Core.Exceptions
{
    public class UriParameterMalformedException : WebExceptionBase
    {
        public UriParameterMalformedException(Type type, string parameterName) : base("Uri parameter type specified {" + parameterName + "} is not of the correct type.  Expected type " + type.Name){}

        public override HttpStatusCode StatusCode
        {
            get {return HttpStatusCode.BadRequest;}
        }

        public override string ErrorCode
        {
            get {return null;}
        }
    }
}
