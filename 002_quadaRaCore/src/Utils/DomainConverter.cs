/*
 * Converts gateway ids between a short form that starts with '#' and a full host name under a
 * fixed suffix, and compares ids written in either form.
 */
using System;

namespace quadaRa.Core.Utils
{
    public static class DomainConverter
    {
        public static string ConvertToDomain(this string shortGatewayId)
        {
            if (shortGatewayId.StartsWith("#", StringComparison.Ordinal))
            {
                // "#abc" becomes "abc.devices.gateway-cloud.example"; an id without '#' is
                // returned unchanged.
                return shortGatewayId.Substring(1) + ".devices.gateway-cloud.example";
            }
            else
            {
                return shortGatewayId;
            }
        }

        public static string ConvertFromDomain(this string fullDomainName)
        {
            if (fullDomainName.EndsWith(".devices.gateway-cloud.example", StringComparison.Ordinal))
            {
                // Replace removes every occurrence of the suffix, not only the one at the end.
                return "#" + fullDomainName.Replace(".devices.gateway-cloud.example", String.Empty);
            }
            else
            {
                return fullDomainName;
            }
        }

        public static bool DomainsEqual(this string domain1, string domain2)
        {
            if(domain1 == null || domain2 == null)
            {
                return domain1 == domain2;
            }

            // Both ids are brought to the full form, so "#abc" equals
            // "abc.devices.gateway-cloud.example".
            return ConvertToDomain(domain1) == ConvertToDomain(domain2);
        }
    }
}
