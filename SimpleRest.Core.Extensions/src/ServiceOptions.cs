/*
 * Plain data classes that describe a service endpoint: its address, accepted verbs, whether
 * authentication is needed, optional parameters, a description and the errors it can return.
 * ServiceOptions holds OptionalParameter and ErrorCode lists, and each ErrorCode holds its own
 * Link list. These classes neither check nor initialise their values, so every string and list is
 * null until a caller assigns it.
 */
using System;
using System.Collections.Generic;

namespace SimpleRest.Core.Extensions
{
	public class ServiceOptions
	{
		private string _uri;
		/// <summary>
		/// Verb names are plain strings, and nothing here restricts them to known HTTP methods.
		/// </summary>
		private List<string> _supportedVerbs;
		private bool _isAuthenticationRequired;
		private List<OptionalParameter> _optionalParameters;
		private string _description;
		private List<ErrorCode> _errorCodes;

		public string Uri { get { return _uri; } set { _uri = value; } }
		/// <summary>
		/// The setter replaces the whole list reference.
		/// </summary>
		public List<string> SupportedVerbs { get { return _supportedVerbs; } set { _supportedVerbs = value; } }
		public bool IsAuthenticationRequired { get { return _isAuthenticationRequired; } set { _isAuthenticationRequired = value; } }
		public List<OptionalParameter> OptionalParameters { get { return _optionalParameters; } set { _optionalParameters = value; } }
		public string Description { get { return _description; } set { _description = value; } }
		public List<ErrorCode> ErrorCodes { get { return _errorCodes; } set { _errorCodes = value; } }
	}

	public class OptionalParameter
	{
		private string _name;
		private string _type;
		private string _description;

		public string Name { get { return _name; } set { _name = value; } }
		/// <summary>
		/// The type is free text, not a System.Type.
		/// </summary>
		public string Type { get { return _type; } set { _type = value; } }
		public string Description { get { return _description; } set { _description = value; } }
	}

	public class ErrorCode
	{
		private string _code;
		private string _description;
		private List<Link> _links;

		public string Code { get { return _code; } set { _code = value; } }
		public string Description { get { return _description; } set { _description = value; } }
		public List<Link> Links { get { return _links; } set { _links = value; } }
	}

	public class Link
	{
		private string _uri;
		private string _description;

		public string Uri { get { return _uri; } set { _uri = value; } }
		public string Description { get { return _description; } set { _description = value; } }
	}
}
