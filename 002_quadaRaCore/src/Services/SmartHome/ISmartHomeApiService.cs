/*
 * Declares fetching the whole smart home structure as a single observable result.
 */
using System;
using System.Reactive;

namespace quadaRa.Core.Services.SmartHome
{
    public interface ISmartHomeApiService
    {
        IObservable<ISmartHomeStructure> GetSmartHomeStructure();
    }
}
