/*
 * Declares starting and stopping demo mode, and requesting a demo call with a time given in
 * seconds.
 */
using System;

namespace quadaRa.Core.Services.Demo
{
    public interface IDemoModeService
    {
        IObservable<bool> StartDemoMode();
        void StopDemoMode();
        IObservable<bool> RequestDemoCall(int timeInSeconds);
    }
}
