using System.Collections.Generic;
using System.Net;

namespace SimpleRest.Core
{
    /// <summary>
    /// An operation's result: the content to write and the status to answer with (200 unless
    /// given).
    /// </summary>
    public class OperationResponse : IOperationResponse
    {
        public OperationResponse(HttpStatusCode statusCode)
            : this(null, statusCode)
        {
        }

        public OperationResponse(object content)
            : this(content, HttpStatusCode.OK)
        {
        }

        public OperationResponse(object content, HttpStatusCode statusCode)
        {
            Content = content;
            StatusCode = statusCode;
            ResponseHeaders = new List<Header>();
        }

        public object Content { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Added to the response's headers by the pipeline.
        /// </summary>
        internal List<Header> ResponseHeaders { get; private set; }

        /// <summary>
        /// Answers 302 Found with the uri in the Location header.
        /// </summary>
        public static OperationResponse Redirect(string uri)
        {
            var response = new OperationResponse(HttpStatusCode.Found);
            response.ResponseHeaders.Add(new Header("Location", uri));
            return response;
        }
    }

    /// <summary>
    /// An operation response whose content is of type T; T is what schemas and samples describe.
    /// </summary>
    public class OperationResponse<T> : OperationResponse
    {
        public OperationResponse(HttpStatusCode statusCode)
            : base(statusCode)
        {
        }

        public OperationResponse(T content)
            : base(content)
        {
        }

        public OperationResponse(T content, HttpStatusCode statusCode)
            : base(content, statusCode)
        {
        }
    }
}
