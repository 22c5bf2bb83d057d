/*
 * Answers an OPTIONS request with a description of the service. It runs the pipeline's message
 * handlers for an OPTIONS Operation built on the spot, picks a response formatter, obtains the
 * description, serializes it and writes it as UTF-8 text. The description comes from an
 * ExtendedConfiguration's DocumentationHandler when one is set and returns non-null, and otherwise
 * from DocumentationUtility.GetOptions. Response handlers run in the finally block whatever
 * happens inside the try. On any failure the output is cleared, the status becomes 500, and the
 * body is whatever Content the error handling put on httpResponse, serialized by the same
 * formatter.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Routing;
using SimpleRest;

namespace SimpleRest.Core.Extensions.Routes
{
    public class DescriptionHttpHandler : IHttpHandler
    {
        public readonly Configuration Configuration;
        public readonly RequestContext RequestContext;

        public Pipeline OperationPipeline { get; private set; }

        public DescriptionHttpHandler(Pipeline operationPipeline, Configuration configuration, RequestContext requestContext)
        {
            Configuration = configuration;
            RequestContext = requestContext;
            OperationPipeline = operationPipeline;
        }
        /// <summary>
        /// False, because each instance holds one request's RequestContext.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var httpRequest = new HttpRequestMessage(RequestContext);
            // httpResponse is not what reaches the client; it carries status and error Content
            // between ErrorHandler, the response handlers and the failure branch.
            var httpResponse = new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
            };
            // An Operation made for this request alone, with the name and verb OPTIONS at the
            // absolute request URL, so message handlers get a context even though no service
            // method runs.
            Operation options = new Operation("OPTIONS", typeof(string), context.Request.Url.AbsoluteUri, null, "OPTIONS", new List<OperationParameter>());

            // This runs before the try, so an exception here escapes the handler. The returned
            // list is what ExecuteResponseHandlers needs in the finally block.
            var executedResponseHandlers = OperationPipeline.ExecuteMessageHandlers(new MessageHandlerContext(httpRequest, OperationPipeline.ServiceType, options), Configuration);
            var isValid = true;
            IMediaTypeFormatter mediaTypeFormatter = null;
            try
            {

                mediaTypeFormatter = Pipeline.GetResponseMediaTypeFormatter(new HttpRequestMessage(RequestContext), Configuration);

                // A null formatter answers 415. Returning inside the try still runs the finally
                // block, so response handlers see this request too.
                if (mediaTypeFormatter == null || !mediaTypeFormatter.CanSerialize(typeof(Documentation.Options)))
                {
                    context.Response.StatusCode = (int) HttpStatusCode.UnsupportedMediaType;
                    context.Response.End();
                    return;
                }

                object description = null;
                try
                {
                    // Only an ExtendedConfiguration may supply its own description handler. Any other
                    // Configuration gets the generated options.
                    if (Configuration is ExtendedConfiguration)
                    {

                        var extended = (Configuration as ExtendedConfiguration);

                        if (extended.DocumentationHandler == null)
                        {
                            description =
                                Documentation.DocumentationUtility.GetOptions(OperationPipeline.ServiceType,
                                                                                Configuration);
                        }
                        else
                        {
                            // The handler's Options replace the generated ones, and a null result
                            // falls back to them below.
                            description = extended.DocumentationHandler(OperationPipeline.ServiceType, Configuration);

                            //For safety reasons, double check that the documentation handler actually returned a value
                            if (description == null)
                            {
                                description =
                                    Documentation.DocumentationUtility.GetOptions(OperationPipeline.ServiceType,
                                                                                    Configuration);

                            }
                        }
                    }
                    else
                    {
                        description = Documentation.DocumentationUtility.GetOptions(OperationPipeline.ServiceType, Configuration);
                    }
                }
                catch (Exception err)
                {
                    // A failure while building the description goes to ErrorHandler and fails the
                    // request with a 500 below; whatever is written meanwhile is cleared there.
                    isValid = false;
                    // ErrorHandler gets httpResponse, and any Content it sets there becomes the
                    // body of the 500 written in the failure branch.
                    Configuration.ErrorHandler(new ErrorHandlerEventArgs(err, OperationPipeline.ServiceType,
                                                                            httpRequest, httpResponse));
                }
                if (mediaTypeFormatter == null)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.UnsupportedMediaType;
                    context.Response.End();
                    return;
                }
                // If building the description failed, description is null here and is still
                // serialized; the failure branch then clears that output.
                var ms = mediaTypeFormatter.Serialize(description);

                // ReadToEnd seeks to 0 first, so a formatter that leaves the stream at its end, as
                // the DataContractSerializer one does, still yields the whole body.
                string s = Encoding.UTF8.GetString(ReadToEnd(ms));

                context.Response.Write(s);

                ms.Close();
            }
            catch
            {
                // Errors from formatter lookup, serialization or writing land here and are not
                // passed to ErrorHandler.
                isValid = false;
            }
            finally
            {
                OperationPipeline.ExecuteResponseHandlers(executedResponseHandlers, httpResponse);
            }

            if (!isValid)
            {
                httpResponse.StatusCode = HttpStatusCode.InternalServerError;

                context.Response.StatusCode = (int)httpResponse.StatusCode;
                context.Response.Clear();

                // Without a formatter, or without Content from ErrorHandler or the response
                // handlers, the 500 goes out with an empty body.
                if (mediaTypeFormatter == null || httpResponse.Content == null)
                {
                    context.Response.End();
                    return;
                }

                var errorStream = mediaTypeFormatter.Serialize(httpResponse.Content);
                string errorString = Encoding.UTF8.GetString(ReadToEnd(errorStream));

                context.Response.Write(errorString);
                context.Response.End();
            }
        }


        /// <summary>
        /// Returns T for Nullable&lt;T&gt; and the type itself otherwise. For a non-generic type
        /// GetGenericTypeDefinition throws, and the empty catch turns that into the fallback.
        /// </summary>
        private Type GetParameterType(Type type)
        {
            try
            {
                if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    return type.GetGenericArguments()[0];
                }
            }
            catch { }
            return type;
        }
        /// <summary>
        /// Reads from position 0 and doubles the buffer whenever an extra byte follows a full
        /// buffer. It then trims the buffer to the count read and restores the original position of
        /// a seekable stream.
        /// </summary>
        private static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[stream.Length];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            System.Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            System.Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    System.Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }
    }
}
