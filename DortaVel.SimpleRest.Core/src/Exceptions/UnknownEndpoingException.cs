/*
 * Exception with a fixed message for a request to an endpoint that does not exist.
 */
using System;

namespace DortaVel.SimpleRest.Core.Exceptions
{
	public class UnknownEndpoingException : Exception
	{
		public UnknownEndpoingException()
			: base("The requested resource/endpoint does not exist.")
		{
		}
	}
}
