/*
 * Answers a GET on a .SAMPLE URL with an example instance of an operation's return type,
 * serialized by the response formatter for the request. It runs the message handlers for a GET
 * Operation built for the request, unwraps an IOperationResponse type to its first generic
 * argument, and writes the sample as UTF-8 text. A wrapper without generic arguments gives 204,
 * and a failure while unwrapping gives 500. A failure while building or serializing the sample
 * gives 500 with any Content the error handler set. Response handlers run once at the end, and the
 * response is then ended.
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
    public class SampleResponseHttpHandler : IHttpHandler
    {
        public readonly Configuration Configuration;
        public readonly RequestContext RequestContext;

        public Pipeline OperationPipeline { get; private set; }
        private readonly Type ReturnType;
        private readonly Type ServiceType;

        public SampleResponseHttpHandler(Pipeline operationPipeline, Type serviceType, Type returnType, Configuration configuration, RequestContext requestContext)
        {
            ReturnType = returnType;
            OperationPipeline = operationPipeline;
            Configuration = configuration;
            RequestContext = requestContext;
            ServiceType = serviceType;
        }

        public bool IsReusable
        {
            // False, because each instance holds one request's context and types.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var httpRequest = new HttpRequestMessage(RequestContext);
            var httpResponse = new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
            };
            
            Operation getSample = new Operation("Get.SAMPLE", typeof(string), context.Request.Url.AbsoluteUri, null, "GET", new List<OperationParameter>());
            // The returned list is passed to ExecuteResponseHandlers at the end, so each handler
            // that ran sees the response.
            var executedResponseHandlers = OperationPipeline.ExecuteMessageHandlers(new MessageHandlerContext(httpRequest, OperationPipeline.ServiceType, getSample), Configuration);

            bool isValid = true;

            var mediaTypeFormatter = Pipeline.GetResponseMediaTypeFormatter(new HttpRequestMessage(RequestContext), Configuration);
            // The check uses ReturnType before any unwrapping. Returning here ends the request
            // before the response handlers at the end run.
            if (mediaTypeFormatter == null || !mediaTypeFormatter.CanSerialize(ReturnType))
            {
                context.Response.StatusCode = (int)HttpStatusCode.UnsupportedMediaType;
                context.Response.End();
                return;
            }

            var canProcess = true;
            var returnType = ReturnType;

            try
            {
                // Example: a return type SomeResponse<Customer, Fault> that implements
                // IOperationResponse gives Customer as the sample type. A non-generic
                // implementation has no generic arguments and gives 204 below.
                if (returnType.GetInterface(typeof(IOperationResponse).FullName) != null)
                {
                    var successResponses = returnType.GetGenericArguments();
                    if (successResponses.Count() == 0)
                    {
                        canProcess = false;
                    }
                    else
                    {
                        returnType = successResponses.First();
                    }
                }

            }
            catch
            {
                // An exception here, such as one from a null ReturnType, leads to a 500 with no
                // body.
                isValid = false;
            }

            if (canProcess && isValid)
            {
                try
                {
                    var ms = mediaTypeFormatter.Serialize(TypeCache.GetHydratedSampleObject(returnType));

                    string s = Encoding.UTF8.GetString(ReadToEnd(ms));

                    context.Response.Write(s);
                }
                catch (Exception err)
                {
                    // A hydration or serialization failure answers 500; ErrorHandler gets this
                    // request's response message, and the Content it sets is written.
                    httpResponse.StatusCode = HttpStatusCode.InternalServerError;
                    Configuration.ErrorHandler(new ErrorHandlerEventArgs(err, ServiceType,
                                                                            new HttpRequestMessage(RequestContext),
                                                                            httpResponse));
                    if (httpResponse.Content != null)
                    {
                        context.Response.Write(Encoding.UTF8.GetString(ReadToEnd(mediaTypeFormatter.Serialize(httpResponse.Content))));
                    }
                }

                // On success httpResponse's status is still 200; on failure it is whatever
                // ErrorHandler left after the status was set to 500.
                context.Response.StatusCode = (int)httpResponse.StatusCode;
            }
            else if (!canProcess)
            {
                context.Response.StatusCode = (int)HttpStatusCode.NoContent;
            }
            else if (!isValid)
            {
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }

            // In the 204 branch and the branch for a failed unwrap, only context.Response changed,
            // so httpResponse still reads 200 here.
            OperationPipeline.ExecuteResponseHandlers(executedResponseHandlers, httpResponse);

            context.Response.End();
        }

        /// <summary>
        /// Reads from position 0, doubles the buffer whenever a probed extra byte shows more data,
        /// trims the buffer to the count read, and restores a seekable stream's position.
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
