/*
 * Declares turning an MQTT connection URI string into client options.
 */
using quadaRa.Core.Services.MQTT.Models;

namespace quadaRa.Core.Services.MQTT.Parser
{
    public interface IUriParser
    {
        ClientOptions Parse(string uri);
    }
}
