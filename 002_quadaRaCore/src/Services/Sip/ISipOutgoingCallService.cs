/*
 * Declares starting an outgoing call for an account to a camera given as a string.
 */
using quadaRa.Core.Services.Api;
using System;
using System.Reactive;

namespace quadaRa.Core.Services.Sip
{
    public interface ISipOutgoingCallService
    {
        IObservable<Unit> StartCall(IAccount account, string camera);
    }
}
