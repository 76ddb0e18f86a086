/*
 * Declares an observable that emits found gateways as SSDP items.
 */
using quadaRa.Core.Model.Ssdp;
using System;

namespace quadaRa.Core.Services.Ssdp
{
    public interface IGatewaySearchService
    {
        IObservable<SsdpItem> OnGatewayFound { get; }
    }
}
