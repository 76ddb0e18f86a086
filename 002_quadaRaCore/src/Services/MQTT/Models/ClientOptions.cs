/*
 * Holds broker connection settings. UriParser fills Server and Port, and MQTTConnectionManager
 * adds the client id and credentials.
 */
namespace quadaRa.Core.Services.MQTT.Models
{
    public class ClientOptions
    {
        public string Server { get; set; } = default!;
        public int Port { get; set; }
        public string? UserName { get; set; }
        public string? Password { get; set; }
        public string? ClientId { get; set; }
    }
}
