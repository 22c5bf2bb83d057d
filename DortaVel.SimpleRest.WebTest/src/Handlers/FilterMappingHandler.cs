using System;
using DortaVel.SimpleRest.Core.Routing.Messages;
using DortaVel.SimpleRest.Core.Routing;
using System.Collections.Generic;

namespace DortaVel.SimpleRest.WebTest.Handlers
{
    /// <summary>
    /// Maps a query value of the form {a, b} to a Filter holding the trimmed field names.
    /// </summary>
    public class FilterMappingHandler : OperationMappingHandler
    {
        /// <summary>
        /// Without an argument, the output parameter is named "filter".
        /// </summary>
        public FilterMappingHandler() : base("filter") { }
        public FilterMappingHandler(string outputParameterName) : base(outputParameterName) { }

        /// <summary>
        /// Executes a parameter mapping and returns the result value to be injected into  an operation.
        /// </summary>
        /// <param name="request">The request used to evaluate operations and parameters.</param>
        /// <param name="operation">The target operation that will have its paramers mapped.</param>
        /// <returns>Value of any type to be injected into an operation.</returns>
        public override object ExecuteMapping(Core.Routing.Messages.IHttpRequestMessage request, Core.Routing.Operation operation)
        {
            // Everything after the first '?' is treated as the query; no URL decoding is done.
            var uri = request.Uri.Split('?');
            string qs = null;
            if (uri.Length > 1)
            {
                qs = uri[1];
                foreach (var q in qs.Split('&'))
                {
                    // A pair without '=' yields a null value and is skipped below; text after a
                    // second '=' is dropped.
                    var p = q.Split('=');
                    string key = null, val = null;
                    if (p.Length > 0) key = p[0];
                    if (p.Length > 1) val = p[1];
                    // The key match ignores case, so "Filter=" also matches.
                    if (key.ToLower().Equals("filter"))
                    {
                        // Only a value wrapped in braces counts; otherwise the search goes on to
                        // later pairs.
                        if (val != null && val.StartsWith("{") && val.EndsWith("}"))
                        {
                            var fields = new List<string>();
                            // Trim removes all leading and trailing braces; empty entries are
                            // dropped, so "{}" gives an empty Filter.
                            foreach (var fs in val.Trim('}', '{').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                                fields.Add(fs.Trim());
                            // The first matching filter pair wins.
                            return new Entities.Filter(fields);
                        }
                    }
                }
            }
            // Null when there is no query or no valid filter pair.
            return null;
        }
    }
}
