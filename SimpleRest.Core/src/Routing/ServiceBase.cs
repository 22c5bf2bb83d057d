/*
 * Base class for services: it collects mapping handlers through AddMapping and exposes the current
 * request and registered operations, which are assigned through internal fields. It also offers
 * empty overridable hooks named for before, after and on an exception in an operation.
 */
using System;
using System.Collections.Generic;

namespace SimpleRest.Core
{
    public abstract class ServiceBase
    {
        internal List<IOperationMappingHandler> _mappings = new List<IOperationMappingHandler>();
        internal IHttpRequestMessage _request;
        internal IEnumerable<Operation> _registeredOperations;

        protected IEnumerable<IOperationMappingHandler> Mappings
        {
            get { return _mappings; }
        }

        /// <summary>
        /// Internal view of the protected IsReusable, so assembly code can read a subclass's
        /// override.
        /// </summary>
        internal bool _isReusable
        {
            get
            {
                return IsReusable;
            }
        }

        /// <summary>
        /// False unless a subclass overrides it.
        /// </summary>
        protected virtual bool IsReusable
        {
            get
            {
                return false;
            }
        }

        protected IHttpRequestMessage Request
        {
            get { return _request; }
        }

        protected IEnumerable<Operation> RegisteredOperations
        {
            get { return _registeredOperations; }
        }

        public virtual void OperationPreExecution(Operation targetOperation)
        {
        }

        public virtual void OperationPostExecution(Operation targetOperation, object value)
        {
        }

        public virtual void OperationExecutionException(Operation targetOperation, Exception ex)
        {
        }

        protected void AddMapping(IOperationMappingHandler mapping)
        {
            _mappings.Add(mapping);
        }
    }
}
