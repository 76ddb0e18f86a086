/*
 * Declares the controls used during a call: mute, switching between hands-free and phone speaker,
 * toggling the light, opening the door, and listing and firing triggers. Each of these actions has
 * a matching observable, so other code can react to mute, speaker, light and door events.
 */
using IPClient.Interfaces;
using System;
using System.Reactive;

namespace quadaRa.Core.Services.Call
{
    public enum SpeakerMode
    {
        HandsFree,
        PhoneSpeaker
    }
    public interface ICallControlService
    {
        void Mute(bool mute);
        void ChangeSpeaker(SpeakerMode mode);
        IObservable<Unit> ToggleLight();
        IObservable<Unit> OpenDoor();

        IObservable<SpeakerMode> OnSpeakerModeChanged();
        IObservable<bool> OnMicrophoneMuted();
        IObservable<Unit> OnLightToggled();
        IObservable<Unit> OnOpenDoor();

        IObservable<ITrigger> GetTriggers();
        IObservable<Unit> CallTrigger(ITrigger trigger);
    }
}
