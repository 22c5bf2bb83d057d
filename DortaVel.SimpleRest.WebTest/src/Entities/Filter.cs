/*
 * Wraps a list of filter strings, given either as a list or as separate arguments.
 */
using System.Collections.Generic;
using System.Linq;

namespace DortaVel.SimpleRest.WebTest.Entities
{
    public class Filter
    {
        public Filter(List<string> filters)
        {
            // Stores the caller's list itself, not a copy, so later changes to it show through
            // Filters.
            this.Filters = filters;
        }
        public Filter(params string[] filters)
        {
            this.Filters = filters.ToList();
        }

        public List<string> Filters { get; private set; }
    }
}
