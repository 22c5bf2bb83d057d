/*
 * Answers a request with an XSD schema for the data types one service exposes. ProcessRequest
 * reflects over the service type's public methods and counts as operations only those carrying an
 * attribute that implements IWebInvokeAttribute. For each one it takes the return type and every
 * parameter type, unwraps up to two levels of single-argument generics, and skips types
 * ObjectCache reports as primitive and types already collected. XsdSerializer turns the collected
 * list into the text written to the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;

using DortaVel.SimpleRest.Serialization;

namespace DortaVel.SimpleRest.Core.Extensions.Routes
{
    public class XsdHttpHandler : IHttpHandler
    {
        private readonly Type ServiceType;

        public XsdHttpHandler(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public bool IsReusable
        {
            // Returning false tells ASP.NET not to reuse this instance for another request.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            List<Type> typesToImport = new List<Type>();
            // GetMethods returns public methods only, both instance and static, including
            // inherited ones.
            foreach (System.Reflection.MethodInfo methodInfo in ServiceType.GetMethods())
            {
                // Passing false ignores attributes inherited from base-class declarations of the
                // method.
                object[] customisedAttributes = methodInfo.GetCustomAttributes(false);

                foreach (object customisedAttribute in customisedAttributes)
                {
                    if (customisedAttribute is IWebInvokeAttribute)
                    {
                        Type outputTypeOrGenericWrapped = methodInfo.ReturnType;
                        // Unwraps a generic with exactly one type argument, twice at most.
                        // Example: Task<List<Order>> becomes List<Order>, then Order.
                        // Dictionary<K,V> has two arguments and is kept whole; a non-generic type
                        // gives an empty array and is left unchanged.
                        if (outputTypeOrGenericWrapped.GetGenericArguments() != null && outputTypeOrGenericWrapped.GetGenericArguments().Count() == 1)
                            outputTypeOrGenericWrapped = outputTypeOrGenericWrapped.GetGenericArguments()[0];
                        if (outputTypeOrGenericWrapped.GetGenericArguments() != null && outputTypeOrGenericWrapped.GetGenericArguments().Count() == 1)
                            outputTypeOrGenericWrapped = outputTypeOrGenericWrapped.GetGenericArguments()[0];

                        if (!ObjectCache.IsPrimiviteType(outputTypeOrGenericWrapped) && !typesToImport.Contains(outputTypeOrGenericWrapped))
                            typesToImport.Add(outputTypeOrGenericWrapped);

                        foreach (System.Reflection.ParameterInfo parameterInfo in methodInfo.GetParameters())
                        {
                            Type inputTypeOrGenericWrapped = parameterInfo.ParameterType;
                            if (inputTypeOrGenericWrapped.GetGenericArguments() != null && inputTypeOrGenericWrapped.GetGenericArguments().Count() == 1)
                                inputTypeOrGenericWrapped = inputTypeOrGenericWrapped.GetGenericArguments()[0];
                            if (inputTypeOrGenericWrapped.GetGenericArguments() != null && inputTypeOrGenericWrapped.GetGenericArguments().Count() == 1)
                                inputTypeOrGenericWrapped = inputTypeOrGenericWrapped.GetGenericArguments()[0];

                            if (!ObjectCache.IsPrimiviteType(inputTypeOrGenericWrapped) && !typesToImport.Contains(inputTypeOrGenericWrapped))
                                typesToImport.Add(inputTypeOrGenericWrapped);
                        }

                        // Stops after the first matching attribute, so a method carrying several
                        // such attributes has its types collected once.
                        break;
                    }
                }
            }

            XsdSerializer serializer = new XsdSerializer();

            context.Response.Write(serializer.Serialize(typesToImport.ToArray()));
        }

    }
}
