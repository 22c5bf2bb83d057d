/*
 * Describes one HTTP operation found by reflection: target method, verb, full URI template and
 * parameters, as built by the route utility.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SimpleRest.Core
{
    public class Operation
    {
        #region Constructor

        /// <summary>
        /// Stores the arguments unchecked; Parameters keeps the passed enumerable itself, and the
        /// private setters leave this constructor as the only writer.
        /// </summary>
        public Operation(string name, Type returnType, string uriTemplate, MethodInfo method, string httpMethod, IEnumerable<OperationParameter> parameters)
        {
            Name = name;
            Parameters = parameters;
            ReturnType = returnType;
            UriTemplate = uriTemplate;
            TargetMethod = method;
            HttpMethod = httpMethod;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public IEnumerable<OperationParameter> Parameters { get; private set; }

        public Type ReturnType { get; private set; }

        public string UriTemplate { get; private set; }

        public MethodInfo TargetMethod { get; private set; }

        public string HttpMethod { get; private set; }

        #endregion
    }
}
