/*
 * Answers a GET on an .XSD URL with an XML schema for an operation's return type. The schema is
 * produced by XsdSerializer and written as a string, not through a media formatter. The handler
 * runs the message handlers for a GET Operation built for the request, unwraps an
 * IOperationResponse type to its first generic argument, and formats the schema only when an
 * ExtendedConfiguration asks for it. Response handlers run in the finally block. On failure the
 * error handler may set Content, which is then formatted by the request's response formatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Routing;
using SimpleRest.Serialization;

namespace SimpleRest.Core.Extensions.Routes
{
    public class XsdHttpHandler : IHttpHandler
    {
        public readonly Configuration Configuration;
        public readonly RequestContext RequestContext;

        public Pipeline OperationPipeline { get; private set; }
        private readonly Type ReturnType;

        public XsdHttpHandler(Pipeline operationPipeline, Type returnType, Configuration configuration, RequestContext requestContext)
        {
            ReturnType = returnType;
            OperationPipeline = operationPipeline;
            Configuration = configuration;
            RequestContext = requestContext;
        }

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var httpRequest = new HttpRequestMessage(RequestContext);
            var httpResponse = new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
            };

            // Made for this request, so message handlers see a GET at the request URL.
            Operation getXsd = new Operation("Get.XSD", typeof(string), context.Request.Url.AbsoluteUri, null, "GET", new List<OperationParameter>());
            
            // This runs before the try, so an exception here escapes without running the response
            // handlers.
            var executedResponseHandlers = OperationPipeline.ExecuteMessageHandlers(new MessageHandlerContext(httpRequest, OperationPipeline.ServiceType, getXsd), Configuration);

            bool isValid = true;

            IMediaTypeFormatter mediaTypeFormatter = null;

            try
            {
                var returnType = ReturnType;


                if (returnType.GetInterface(typeof(IOperationResponse).FullName) != null)
                {
                    var successResponses = returnType.GetGenericArguments();

                    // A wrapper without generic arguments returns with an empty body and status
                    // 200; the finally block still runs the response handlers.
                    if (successResponses.Count() == 0)
                    {
                        return;
                    }

                    returnType = successResponses.First();
                }

                var xsdSerializer = new XsdSerializer();

                // Indented output needs both an ExtendedConfiguration and its
                // ExtendedOptions.IsXsdFormatted set; any other Configuration gives unformatted
                // XSD.
                xsdSerializer.IsOutputFormatted = Configuration is ExtendedConfiguration && (Configuration as ExtendedConfiguration).ExtendedOptions.IsXsdFormatted;

                string xsd = xsdSerializer.Serialize(returnType);

                context.Response.Write(xsd);

            }
            catch (Exception err)
            {
                // Reported like a failed operation: 500, and the error handler may set the body.
                isValid = false;
                httpResponse.StatusCode = HttpStatusCode.InternalServerError;
                Configuration.ErrorHandler(new ErrorHandlerEventArgs(err, OperationPipeline.ServiceType, httpRequest, httpResponse));
            }
            finally
            {

                OperationPipeline.ExecuteResponseHandlers(executedResponseHandlers, httpResponse);
            }

            // The formatter is looked up only here, on failure, to format whatever Content the
            // error and response handlers set; with none, the error goes out with an empty body.
            // Clear first drops any partly written schema.
            if (!isValid)
            {
                context.Response.Clear();
                context.Response.StatusCode = (int)httpResponse.StatusCode;
                if (httpResponse.Content == null)
                {
                    context.Response.End();
                    return;
                }

                mediaTypeFormatter = Pipeline.GetResponseMediaTypeFormatter(new HttpRequestMessage(RequestContext), Configuration);

                // CanSerialize is asked about ReturnType, not about the Content being written.
                // With no formatter, the status becomes 415 instead of 500.
                if (mediaTypeFormatter == null || !mediaTypeFormatter.CanSerialize(ReturnType))
                {
                    context.Response.StatusCode = (int)HttpStatusCode.UnsupportedMediaType;
                    context.Response.End();
                    return;
                }
                // ReadToEnd below rewinds the stream, so the whole Content is written whatever
                // position Serialize leaves.
                var ms = mediaTypeFormatter.Serialize(httpResponse.Content);

                string s = Encoding.UTF8.GetString(ReadToEnd(ms));

                context.Response.Write(s);
                context.Response.End();
            }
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
