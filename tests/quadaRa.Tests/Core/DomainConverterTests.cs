/*
 * Checks three things: a '#' short gateway id expands to its full host name and folds back, an
 * address with a port stays unchanged, and comparing with null gives false.
 */
using quadaRa.Core.Utils;
using Xunit;

namespace quadaRa.Tests.Core
{
    public class DomainConverterTests
    {
        [Fact]
        public void ShortGatewayIdsExpandAndFold()
        {
            Assert.Equal("ab12.devices.gateway-cloud.example", "#ab12".ConvertToDomain());
            Assert.Equal("#ab12", "ab12.devices.gateway-cloud.example".ConvertFromDomain());
            Assert.Equal("192.168.1.5:8443", "192.168.1.5:8443".ConvertToDomain());
            Assert.True("#ab12".DomainsEqual("ab12.devices.gateway-cloud.example"));
            Assert.False("#ab12".DomainsEqual(null));
        }
    }
}
