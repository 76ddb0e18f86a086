/*
 * Validates the gateway version, returning an IDisposable.
 */
using System;

namespace quadaRa.Core.Services
{
    public interface ICompatibilityService
    {
        IDisposable ValidateGatewayVersion();
    }
}
