/*
 * Plain data holder for one documented error: a code string, a numeric HTTP status and a
 * description, filled in by ErrorCodeDescriptionAttribute.GetErrorCode.
 */
namespace SimpleRest.Core.Extensions.Documentation
{
    public class ErrorCode
    {
        private string _code;
        /// <summary>
        /// Kept as an int rather than HttpStatusCode, so values outside the enum can be stored.
        /// </summary>
        private int _statusCode;
        private string _description;

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public int StatusCode
        {
            get { return _statusCode; }
            set { _statusCode = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
