/*
 * Tags a class or method, at most once each, with a resource key string.
 */
using System;

namespace SimpleRest.Core.Extensions.OAuth
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
	public class ProtectedResourceAttribute : Attribute
	{
		public String ResourceKey { get; set; }
	}
}
