using SimpleRest.Core.Exceptions;
namespace SimpleRest.Core.Routing.Handlers {
  using System;
  using System.Linq;

  using System.IO;
  using System.Web;
  using System.Text;
  using System.Web.Routing;

  using System.Reflection;
  using Core;

  public class OperationHttpHandler : IHttpHandler {
    private readonly RequestContext RequestContext;
    private readonly MethodInfo TargetMethod;
    private readonly Type ServiceType;
    private readonly Configuration Configuration;
    private readonly Pipeline OperationPipeline;
    private readonly OperationRoute AssociatedRoute;

    public OperationHttpHandler(Type serviceType, RequestContext requestContext, MethodInfo targetMethod, Configuration configuration) {
      RequestContext = requestContext;
      ServiceType = serviceType;
      Configuration = configuration;
      TargetMethod = targetMethod;
      OperationPipeline = new Pipeline(serviceType);
      // Takes the first registered operation route whose TargetMethod equals this handler's
      // method; its URL template is passed to the pipeline as route information.
      AssociatedRoute = RouteUtility.GetRegisteredOperations().FirstOrDefault(d => d.TargetMethod == TargetMethod);
    }

    /// <summary>
    /// The handler keeps this request's RequestContext in its fields, so a new instance is needed
    /// for each request.
    /// </summary>
    public bool IsReusable {
      get { return false; }
    }

    public void ProcessRequest(HttpContext context) {
      IHttpResponseMessage Response = new HttpResponseMessage();
      IMediaTypeFormatter ResponseMediaTypeFormatter = null;
      var Request = new HttpRequestMessage(RequestContext);
      RouteUtility.raiseIncomingRequest(RequestContext, Request);
      try {
        ResponseMediaTypeFormatter = Pipeline.GetResponseMediaTypeFormatter(Request, Configuration);
        if(ResponseMediaTypeFormatter == null) {
          // Falls back to the first configured formatter when negotiation finds none.
          if(Configuration.MediaTypeFormatters != null && Configuration.MediaTypeFormatters.Count() > 0) ResponseMediaTypeFormatter = Configuration.MediaTypeFormatters.FirstOrDefault();
          // Passing false makes the message name the response rather than the request.
          if(ResponseMediaTypeFormatter == null) throw new MediaTypeFormatterNotFoundException(false);
        }
        // A formatter that cannot write the operation's declared reply (the form formatter) answers
        // 415; void and a plain OperationResponse declare none.
        var replyType = TargetMethod.ReturnType;
        if(replyType != typeof(void) && replyType != typeof(OperationResponse) && !ResponseMediaTypeFormatter.CanSerialize(replyType)) {
          ResponseMediaTypeFormatter = null;
          Response.StatusCode = System.Net.HttpStatusCode.UnsupportedMediaType;
        }
      } catch(Exception exception) {
        // The error handler receives the same Response object that is written below. When no
        // formatter remains, any status it sets is what the client gets.
        Configuration.ErrorHandler(new ErrorHandlerEventArgs(exception, ServiceType, Request, Response));
      }
      // The operation runs only when a formatter that can write its reply was found, so it is never
      // executed when the reply cannot be serialised.
      if(ResponseMediaTypeFormatter != null) {
        var routeInfo = new RouteInformation(AssociatedRoute.Route.Url);
        routeInfo.RouteData = RequestContext.RouteData.Values;
        // Replaces the response built so far with the pipeline's result.
        Response = OperationPipeline.ExecuteOperation(TargetMethod, Request, routeInfo, Configuration);
      }
      // A null result from the pipeline means nothing is written to the HTTP response here.
      if(Response != null) {
        context.Response.StatusCode = (int)Response.StatusCode;
        if(ResponseMediaTypeFormatter != null && Response.Content != null) {
          var stream = ResponseMediaTypeFormatter.Serialize(Response.Content);
          // The serialised content is read in full and decoded as UTF-8 before it is written.
          string text = Encoding.UTF8.GetString(ReadToEnd(stream));
          context.Response.Write(text);
          stream.Close();
        }
        if(Response.ResponseHeaders != null) {
          foreach(var header in Response.ResponseHeaders)
            context.Response.AddHeader(header.Key, header.Value);
        }
      }
    }

    /// <summary>
    /// Reads the whole stream from position 0 and puts a seekable stream back where it was. The
    /// buffer starts at stream.Length. When it fills up, one more byte is read to check for more
    /// data, and if there is more the buffer doubles. Example: Length 4 with 5 bytes gives 4 bytes
    /// read, a fifth byte found, an 8-byte buffer, and a total of 5.
    /// </summary>
    private static byte[] ReadToEnd(Stream stream) {
      long originalPosition = 0;

      if(stream.CanSeek) {
        originalPosition = stream.Position;
        stream.Position = 0;
      }

      try {
        byte[] readBuffer = new byte[stream.Length];

        int totalBytesRead = 0;
        int bytesRead;

        while((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0) {
          totalBytesRead += bytesRead;

          if(totalBytesRead == readBuffer.Length) {
            int nextByte = stream.ReadByte();
            if(nextByte != -1) {
              byte[] temp = new byte[readBuffer.Length * 2];
              Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
              Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
              readBuffer = temp;
              totalBytesRead++;
            }
          }
        }

        byte[] buffer = readBuffer;

        // Trims the buffer to the bytes actually read, such as 5 out of 8.
        if(readBuffer.Length != totalBytesRead) {
          buffer = new byte[totalBytesRead];
          Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
        }

        return buffer;
      } finally {
        // Restores the original position even if reading throws.
        if(stream.CanSeek) {
          stream.Position = originalPosition;
        }
      }
    }



  }
}
