using System;
using System.Collections.Generic;
using RestSharp;

namespace IPClient.Client
{
    /// <summary>
    /// Settings of an API client: base path, timeout and the ApiClient built from them.
    /// </summary>
    public class Configuration : IReadableConfiguration
    {
        private string _basePath = "http://localhost";
        private int _timeout = 100000;
        private ApiClient _apiClient;

        /// <summary>
        /// Turns an error answer (status 400 and up) or a failed transport (status 0) into an
        /// ApiException; the transport's error message is kept in the exception's message.
        /// </summary>
        public static readonly ExceptionFactory DefaultExceptionFactory = (methodName, response) =>
        {
            var status = (int) response.StatusCode;
            if (status >= 400)
                return new ApiException(status, $"Error calling {methodName}: {response.Content}", response.Content);
            if (status == 0)
                return new ApiException(status, $"Error calling {methodName}: {response.ErrorMessage}", response.ErrorMessage);
            return null;
        };

        public string BasePath
        {
            get => _basePath;
            set
            {
                _basePath = value;
                if (_apiClient != null)
                    _apiClient.RestClient.BaseUrl = new Uri(value);
            }
        }

        /// <summary>
        /// HTTP timeout in milliseconds.
        /// </summary>
        public int Timeout
        {
            get => _timeout;
            set
            {
                _timeout = value;
                if (_apiClient != null)
                    _apiClient.RestClient.Timeout = value;
            }
        }

        /// <summary>
        /// Built on first use from BasePath and Timeout.
        /// </summary>
        public ApiClient ApiClient => _apiClient ??= new ApiClient(BasePath) { RestClient = { Timeout = Timeout, UserAgent = UserAgent } };

        public string AccessToken { get; set; }
        public IDictionary<string, string> ApiKey { get; set; } = new Dictionary<string, string>();
        public IDictionary<string, string> ApiKeyPrefix { get; set; } = new Dictionary<string, string>();
        public string DateTimeFormat { get; set; } = "o";
        public IDictionary<string, string> DefaultHeader { get; set; } = new Dictionary<string, string>();
        public string TempFolderPath { get; set; } = System.IO.Path.GetTempPath();
        public string UserAgent { get; set; } = "IPClient/1.0.0/csharp";
        public string Username { get; set; }
        public string Password { get; set; }

        public string GetApiKeyWithPrefix(string apiKeyIdentifier)
        {
            if (!ApiKey.TryGetValue(apiKeyIdentifier, out var apiKey))
                return "";
            return ApiKeyPrefix.TryGetValue(apiKeyIdentifier, out var prefix) ? prefix + " " + apiKey : apiKey;
        }
    }
}
