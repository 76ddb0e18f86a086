using RestSharp;

namespace IPClient.Client
{
    /// <summary>
    /// Holds the RestSharp client that runs the requests of one configuration; its Authenticator
    /// carries the account's credentials.
    /// </summary>
    public class ApiClient
    {
        public ApiClient(string basePath)
        {
            RestClient = new RestClient(basePath);
        }

        public RestClient RestClient { get; set; }
    }
}
