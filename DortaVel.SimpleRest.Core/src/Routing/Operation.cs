/*
 * Describes one operation by name, return type, URI template and parameters, all set once in the
 * constructor because the setters are private.
 */
using System;
using System.Collections.Generic;

namespace DortaVel.SimpleRest.Core.Routing {
    public class Operation {
        public Operation(string name, Type returnType, string uriTemplate, IEnumerable<OperationParameter> parameters) {
            Name = name;
            Parameters = parameters;
            ReturnType = returnType;
            UriTemplate = uriTemplate;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Stored as the same sequence the caller passed, so a lazy sequence is enumerated again on
        /// each read.
        /// </summary>
        public IEnumerable<OperationParameter> Parameters { get; private set; }

        public Type ReturnType { get; private set; }

        public string UriTemplate { get; private set; }
    }
}
