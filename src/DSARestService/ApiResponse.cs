/*
 * Carries a status code, message and payload for an API reply; Populate overwrites all three and
 * returns the same instance, so a reply can be built in one expression.
 */
namespace DSARestService
{
    public class ApiResponse
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public object Response { get; set; }

        public ApiResponse()
        {
        }

        public ApiResponse Populate(int statusCode, string message)
        {
            return Populate(statusCode, message, null);
        }

        public ApiResponse Populate(int statusCode, string message = null, object content = null)
        {
            StatusCode = statusCode;
            Message = message;
            Response = content;
            return this;
        }
    }
}
