// Stand-in for RESTClient's RestResponse and IRestResponse<T>: the outcome of a request to the blob service.
namespace RESTClient
{
    public interface IRestResponse<T>
    {
        bool IsError { get; }
        long StatusCode { get; }
        string ErrorMessage { get; }
        T Data { get; }
    }

    public class RestResponse
    {
        internal RestResponse(long statusCode, string errorMessage, string content)
        {
            StatusCode = statusCode;
            IsError = errorMessage != null;
            ErrorMessage = errorMessage;
            Content = content;
        }

        public bool IsError { get; }
        public long StatusCode { get; }
        public string ErrorMessage { get; }
        public string Content { get; }
    }

    public sealed class RestResponse<T> : RestResponse, IRestResponse<T>
    {
        internal RestResponse(long statusCode, string errorMessage, T data) : base(statusCode, errorMessage, null)
        {
            Data = data;
        }

        public T Data { get; }
    }
}
