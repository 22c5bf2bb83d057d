/*
 * Wraps a list of filter strings; the list constructor keeps the caller's list instead of copying
 * it.
 */
using System.Collections.Generic;
using System.Linq;

namespace SimpleRest.WebTest.Entities
{
	public class Filter
	{
		public Filter(List<string> filters)
		{
			this.Filters = filters;
		}

		public Filter(params string[] filters)
		{
			this.Filters = filters.ToList();
		}

		public List<string> Filters { get; private set; }
	}
}
