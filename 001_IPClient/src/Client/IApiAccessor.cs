using System.IO;
using RestSharp;
using Newtonsoft.Json;
namespace IPClient.Client
{
    /// <summary>
    /// Defines IPClient.Api.Api
    /// </summary>
    public interface IApiAccessor
    {

        /// <summary>
        /// Gets or sets the base url for the API call if it is different from the default API
        /// </summary>
        /// <value>Base URL Path</value>
        Configuration Configuration { get; set; }

        /// <summary>
        /// Gets the base path.
        /// </summary>
        /// <returns>Base path.</returns>
        string GetBasePath();

        /// <summary>
        /// Gets or sets the dependency <see cref="IPClient.Client.ExceptionFactory"/>.
        /// </summary>
        ExceptionFactory ExceptionFactory { get; set; }
    }
}
