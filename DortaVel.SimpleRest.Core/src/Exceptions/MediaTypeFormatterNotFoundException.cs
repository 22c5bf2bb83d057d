/*
 * Exception for when no media type formatter is found; the bool constructor puts "request" or
 * "response" into the message.
 */
namespace DortaVel.SimpleRest.Core.Exceptions {
  using System;

  public class MediaTypeFormatterNotFoundException : Exception {
    public MediaTypeFormatterNotFoundException() : base("No media type formatter could be found for the associated request.") { }
    public MediaTypeFormatterNotFoundException(bool isRequest) : base("No media type formatter could be found for the associated " + (isRequest ? "request" : "response")) { }
  }
}
