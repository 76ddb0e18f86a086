/*
 * Passes door-call actions through to the API and republishes local call state as observables.
 * Mute and speaker mode are held in BehaviorSubjects, so a new subscriber gets the latest value at
 * once. Before any change these are false and HandsFree. Door-open and light events use plain
 * Subjects, so a subscriber only sees events raised after it subscribed.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Utils;
using IPClient.Interfaces;

namespace quadaRa.Core.Services.Call
{
    public class CallControlService : ICallControlService
    {
        private readonly IDoorCallApiService _api;
        private readonly IGalreRo _galreRo;
        private readonly BehaviorSubject<bool> _muteSubject = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<SpeakerMode> _speakerSubject = new BehaviorSubject<SpeakerMode>(SpeakerMode.HandsFree);
        private readonly Subject<Unit> _openDoorSubject = new Subject<Unit>();
        private readonly Subject<Unit> _lightSubject = new Subject<Unit>();

        public CallControlService(IDoorCallApiService api, IGalreRo galreRo)
        {
            _api = api;
            _galreRo = galreRo;
        }

        /// <summary>
        /// Each batch of triggers from the API is flattened into single triggers. "Open" and
        /// "LightKey" are left out because OpenDoor and ToggleLight handle them.
        /// </summary>
        public IObservable<ITrigger> GetTriggers() => _api.GetTriggers().SelectMany(x => x).Where(x => x.Id != "Open" && x.Id != "LightKey");

        public IObservable<Unit> CallTrigger(ITrigger trigger) => _api.CallTrigger(trigger.Id, trigger.Value);

        /// <summary>
        /// The open-door event is raised through DoComplete on the API call's observable, not when
        /// the request is sent.
        /// </summary>
        public IObservable<Unit> OpenDoor() => _api.CallTrigger("Open").DoComplete(() => _openDoorSubject.OnNext(Unit.Default));

        public void Mute(bool mute) => _muteSubject.OnNext(mute);

        public void ChangeSpeaker(SpeakerMode mode) => _speakerSubject.OnNext(mode);

        /// <summary>
        /// The light-toggled event works the same way as the open-door event.
        /// </summary>
        public IObservable<Unit> ToggleLight() => _api.CallTrigger("LightKey")
            .DoComplete(() => _lightSubject.OnNext(Unit.Default));

        public IObservable<SpeakerMode> OnSpeakerModeChanged() => _speakerSubject;

        public IObservable<bool> OnMicrophoneMuted() => _muteSubject;

        public IObservable<Unit> OnLightToggled() => _lightSubject;

        public IObservable<Unit> OnOpenDoor() => _openDoorSubject;
    }
}
