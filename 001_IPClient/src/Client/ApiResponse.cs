using System.Collections.Generic;

namespace IPClient.Client
{
    /// <summary>
    /// The status code, headers and parsed body of an API answer.
    /// </summary>
    /// <typeparam name="T">Type of the body</typeparam>
    public class ApiResponse<T>
    {
        public ApiResponse(int statusCode, IDictionary<string, string> headers, T data)
        {
            StatusCode = statusCode;
            Headers = headers;
            Data = data;
        }

        public int StatusCode { get; private set; }

        public IDictionary<string, string> Headers { get; private set; }

        public T Data { get; private set; }
    }
}
