/*
 * Bundles an incoming request with the service type and operation it targets, in fields that are
 * set once by the constructor and cannot be reassigned.
 */
using System;

namespace SimpleRest.Core
{
    public sealed class MessageHandlerContext
    {
        public MessageHandlerContext(IHttpRequestMessage request, Type targetService, Operation targetOperation)
        {
            Request = request;
            TargetOperation = targetOperation;
            TargetService = targetService;
        }

        public readonly IHttpRequestMessage Request;
        public readonly Operation TargetOperation;
        public readonly Type TargetService;
    }
}
