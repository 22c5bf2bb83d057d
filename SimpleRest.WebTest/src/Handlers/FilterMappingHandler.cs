/*
 * Builds a Filter from the request URI's query string. Parameters are scanned in order, and the
 * name "filter" is matched in any letter case. The first such parameter whose value is wrapped in
 * braces returns its comma-separated items, so filter={a, b} yields "a" and "b". A filter value
 * without braces is skipped, and null is returned when nothing matches.
 */
using System;
using System.Collections.Generic;

using SimpleRest.Core;
using SimpleRest.WebTest.Entities;

namespace SimpleRest.WebTest.Handlers
{
	/// <summary>
	/// Custom operation mapping handler for Filter instances.
	/// </summary>
	public class FilterMappingHandler : OperationMappingHandler
	{
		public FilterMappingHandler() : base("filter") { }
		
		public FilterMappingHandler(string outputParameterName) : base(outputParameterName) { }
		
		public override object ExecuteMapping(IHttpRequestMessage request, Operation operation)
		{
			string uri = request.Uri;
			// Only the text after the first '?' is read; anything after a second '?' falls into
			// later array elements and is ignored.
			string[] envelope = uri.Split('?');
			string query = null;

			if(envelope.Length > 1)
			{
				query = envelope[1];
				string[] strFilters = query.Split('&');
				foreach(string strFilter in strFilters)
				{
					string[] qsParam = strFilter.Split('=');
					string paramName = null;
					string paramValue = null;
					if (qsParam.Length > 0)
						paramName = qsParam[0];

					if (qsParam.Length > 1)
						paramValue = qsParam[1];

					// Split always returns at least one element, so paramName is set even for an
					// empty pair such as the one produced by "&&".
					if(paramName.ToLower().Equals("filter"))
					{
						if(paramValue != null && paramValue.StartsWith("{") && paramValue.EndsWith("}")) 
						{
							List<string> filters = new List<string>();
							// Trim removes every leading and trailing brace, RemoveEmptyEntries
							// drops gaps such as the one in "{a,,b}", and each remaining item is
							// trimmed of whitespace below.
							string[] filterArray = paramValue.Trim(new char[] { '}', '{' }).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
							foreach(string filter in filterArray)
								filters.Add(filter.Trim());

							return new Filter(filters);
						}
					}
				}
			}
			return null;
		}
	}
}
