/*
 * Declares smart home access: listing compartments, observing value updates for one component with
 * a callback for connection status changes, and sending a stream of updates.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

namespace quadaRa.Core.Services.SmartHome
{
    public interface ISmartHomeService
    {
        IObservable<IEnumerable<ICompartment>> GetCompartments();

        IObservable<ValueUpdate> OnValueUpdate(IComponent component, Action<bool> onConnectionStatusChanged);
        IObservable<Unit> SendValueUpdates(IObservable<ValueUpdate> updates);
    }
}
