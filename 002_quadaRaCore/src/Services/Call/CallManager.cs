/*
 * Links an incoming SIP call to the platform call UI and opens the call screen once the call is
 * ready. Each SIP invite waits for the app to become active, is filtered and throttled, and is
 * then passed to HandleInvite. On iOS the screen opens only when both the SIP call and the CallKit
 * call are held; whichever arrives second pushes into _callAnswered. Answered calls navigate to
 * CallViewModel. Timeouts, end actions and cancel actions feed the CallEnded and CallCanceled
 * streams, and ClearCalls resets the held pair.
 */
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Sip;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using Xamarin.Forms;

namespace quadaRa.Core.Services.Call
{
    public class CallManager : ICallManager
    {
        private readonly ILogger _logger;
        private readonly ISipIncomingCallService _incomingCallService;
        private readonly ISipService _sipService;
        private readonly IApplicationStateService _applicationStateService;
        private readonly IVariables _variables;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxTextProvider _textProvider;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// Fed by HandleInvite and PerformAnswerCall, and read only by the navigation pipeline
        /// built in Initialize.
        /// </summary>
        private readonly Subject<ISipIncomingCall> _callAnswered = new Subject<ISipIncomingCall>();
        private readonly Subject<Unit> _callEnded = new Subject<Unit>();
        /// <summary>
        /// Carries the CallKit call id taken through `?.`, so it emits null when no CallKit call is
        /// held.
        /// </summary>
        private readonly Subject<string> _callCanceled = new Subject<string>();

        /// <summary>
        /// On iOS this and _callKitCall form a pair: the call screen opens only when both are
        /// non-null, and ClearCalls resets both.
        /// </summary>
        private ISipIncomingCall? _sipCall;
        private ICall? _callKitCall;
        /// <summary>
        /// Set by NewCallkitCall and disposed as soon as an incoming SIP call reaches the
        /// presentation step, which stops the CallKit timeout.
        /// </summary>
        private IDisposable? _showCallkitCallUntilTimeout;
        private IDisposable? _callTimeoutDisposable;

        public IObservable<Unit> CallEnded => _callEnded;
        public IObservable<string> CallCanceled => _callCanceled;

        public CallManager(ILogger logger,
            ISipIncomingCallService incomingCallService,
            ISipService sipService,
            IApplicationStateService applicationStateService,
            IVariables variables,
            IMvxNavigationService navigationService,
            IUserDialogs userDialogs)
        {
            _logger = logger;
            _incomingCallService = incomingCallService;
            _sipService = sipService;
            _applicationStateService = applicationStateService;
            _variables = variables;
            _navigationService = navigationService;
            // Resolved from the global IoC container rather than injected, so it must be
            // registered before this class is constructed.
            _textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>();
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// Returns one composite; disposing it removes every subscription made here. Calling it
        /// twice would subscribe each pipeline twice.
        /// </summary>
        public IDisposable Initialize()
        {
            var disposables = new CompositeDisposable
            {
                NavigateToCallViewModelOnCallAnswered(),
                HandleIncomingSipCallManagement(),
            };

            // The cancel-on-end link exists only on iOS, where a CallKit call must be closed when
            // the SIP call ends.
            if (Device.RuntimePlatform == Device.iOS)
            {
                disposables.Add(FireCallCanceledOnSipCallEndedOnIOS());
            }

            return disposables;
        }

        /// <summary>
        /// Reacts to every SIP call end whatever its id, and cancels the CallKit call currently
        /// held.
        /// </summary>
        private IDisposable FireCallCanceledOnSipCallEndedOnIOS()
        {
            return _sipService.OnEnd
                .LogOnNext(_logger, x => $">call ended: id: {x.sipCall.CallID} | reason: {x.endReason} | status: {x.status}<", caller: nameof(FireCallCanceledOnSipCallEndedOnIOS), category: LogCategory.SipCall)
                .Subscribe(_ =>
                {
                    _callCanceled.OnNext(_callKitCall?.CallId);
                });
        }

        private IDisposable NavigateToCallViewModelOnCallAnswered()
        {
            // The 100 ms throttle lets only the last answer of a burst navigate. On platforms
            // other than iOS, an answer arriving while the app is not active is dropped, not
            // queued.
            return _callAnswered
                .WhereNotNull()
                .Throttle(TimeSpan.FromMilliseconds(100), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .Where(_ => Device.RuntimePlatform == Device.iOS || _applicationStateService.LastKnownState == ApplicationState.Active)
                .LogOnNext(_logger, call => $">call answered in CallManager: {call.CallID}<", caller: nameof(NavigateToCallViewModelOnCallAnswered), category: LogCategory.SipCall)
                .SelectMany(call => Observable.FromAsync(() => _navigationService.Navigate<CallViewModel, ISipIncomingCall, IDisposable>(call))
                    .Catch((Exception ex) =>
                    {
                        // The navigation error becomes an empty sequence here, so one failed
                        // navigation does not end the outer subscription and later calls still
                        // navigate.
                        _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(_textProvider.Translate("ToastTextConnectionCouldNotBeCreated")));
                        return Observable.Empty<IDisposable>();
                    }))
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(_ =>
                {
                    _callTimeoutDisposable?.Dispose();
                }, _ =>
                {
                    _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(_textProvider.Translate("ToastTextConnectionCouldNotBeCreated")));
                });
        }

        /// <summary>
        /// Each invite waits in WaitForAppToGoToForegroundUntilCallEndOrTimeout and continues only
        /// if it is emitted from there. Consecutive equal calls and an id already presented are
        /// then dropped. The id check runs before the throttle, and LastCallIDReceived is written
        /// only in the subscriber, so two copies within 100 ms both pass the check and the throttle
        /// collapses them into one.
        /// </summary>
        private IDisposable HandleIncomingSipCallManagement()
        {
            return _incomingCallService.OnReceiveIncomingCall
                .WhereNotNull()
                .LogOnNext(_logger, call => $">incoming call in CallManager: {call.CallID}<", caller: nameof(HandleIncomingSipCallManagement), category: LogCategory.SipCall)
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .SelectMany(call => WaitForAppToGoToForegroundUntilCallEndOrTimeout(call))
                .DistinctUntilChanged()
                .Where(call => call.CallID != _incomingCallService.LastCallIDReceived)
                .Throttle(TimeSpan.FromMilliseconds(100), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .Subscribe(call =>
                {
                    // A SIP call has now arrived, so the CallKit timeout started in NewCallkitCall
                    // must not cancel it.
                    _showCallkitCallUntilTimeout?.Dispose();
                    // Recorded before HandleInvite so that a later repeat of the same id is
                    // filtered out upstream.
                    _incomingCallService.LastCallIDReceived = call.CallID;
                    HandleInvite(call);
                    _logger.Log("Call was presented to the user", LogLevel.Info, caller: nameof(HandleIncomingSipCallManagement), category: LogCategory.SipCall);
                }, _ =>
                {
                    _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(_textProvider.Translate("ToastTextConnectionCouldNotBeCreated")));
                });
        }

        /// <summary>
        /// Does nothing if a SIP call is already held. Otherwise starts a timer of
        /// IncomingCallTimeout; if the timer is not disposed first, the user sees a toast and
        /// callId is published on CallCanceled.
        /// </summary>
        public void NewCallkitCall(string callId)
        {
            if (_sipCall != null)
            {
                return;
            }

            _showCallkitCallUntilTimeout = Observable
                .Timer(_variables.IncomingCallTimeout, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .OnDispose(() =>
                {
                    _logger.Log("CallKit timeout disposed", LogLevel.Debug, caller: nameof(NewCallkitCall), category: LogCategory.SipCall);
                })
                .Subscribe(_ =>
                {
                    _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(_textProvider.Translate("ToastTextMaximumCallTimeReached")));
                    _logger.Log($"{nameof(CallManager)}: cancelled the call because of timeout after ({_variables.IncomingCallTimeout})", LogLevel.Info, caller: nameof(NewCallkitCall), category: LogCategory.SipCall);
                    _callCanceled.OnNext(callId);
                }, () =>
                {
                    _logger.Log("CallKit Timeout COMPLETED", LogLevel.Info, caller: nameof(NewCallkitCall), category: LogCategory.Other);
                });
        }

        /// <summary>
        /// On iOS the call is stored and the screen opens only if CallKit has already answered;
        /// otherwise PerformAnswerCall fires it later. This makes the order of the two events
        /// irrelevant. Other platforms open the screen at once.
        /// </summary>
        private void HandleInvite(ISipIncomingCall call)
        {
            _logger.Log($"HandleInvite: {call.CallID}", LogLevel.Info, caller: nameof(HandleInvite), category: LogCategory.SipCall);
            if (Device.RuntimePlatform == Device.iOS)
            {
                _sipCall = call;
                if (_callKitCall != null)
                {
                    _callAnswered.OnNext(call);
                }
            }
            else
            {
                _callAnswered.OnNext(call);
            }
        }

        /// <summary>
        /// Emits the call once, on the first switch to Active. The sequence completes empty if a
        /// SIP end with the same CallID arrives first, or if IncomingCallTimeout elapses; on iOS
        /// that timeout also publishes the held CallKit id on CallCanceled.
        /// </summary>
        private IObservable<ISipIncomingCall> WaitForAppToGoToForegroundUntilCallEndOrTimeout(ISipIncomingCall call)
        {
            return _applicationStateService.OnApplicationStateChanged
                .Where(x => x == ApplicationState.Active)
                .Take(1)
                .TakeUntil(_sipService.OnEnd.Where(x => x.sipCall.CallID == call.CallID).LogOnNext(_logger, _ => $">call ended before app came to foreground<", caller: nameof(WaitForAppToGoToForegroundUntilCallEndOrTimeout), category: LogCategory.Other))
                .TakeUntil(Observable.Timer(_variables.IncomingCallTimeout, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler).LogOnNext(_logger, _ => $">IncomingCallTimeout triggered in background while waiting to come to foreground!<", caller: nameof(WaitForAppToGoToForegroundUntilCallEndOrTimeout), category: LogCategory.Other).OperatorIf(Device.RuntimePlatform == Device.iOS, x => x.Do(__ =>
                {
                    _callCanceled.OnNext(_callKitCall?.CallId);
                }), null))
                .Select(_ => call);
        }

        /// <summary>
        /// Only iOS keeps the CallKit call. If HandleInvite already stored the SIP call, answering
        /// here triggers navigation; otherwise HandleInvite triggers it when the SIP call arrives.
        /// </summary>
        public void PerformAnswerCall(ICall call)
        {
            _logger.Log("CallManager: PerformAnswerCall: " + call.CallId, LogLevel.Info, caller: nameof(PerformAnswerCall), category: LogCategory.Other);
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            _callKitCall = call;
            if (_sipCall != null)
            {
                _callAnswered.OnNext(_sipCall!);
            }
        }

        /// <summary>
        /// The call timeout is disposed on every platform, but only iOS publishes CallEnded and
        /// clears the held pair.
        /// </summary>
        public void PerformEndCall()
        {
            _logger.Log("CallManager: PerformEndCall", LogLevel.Info, caller: nameof(PerformEndCall), category: LogCategory.SipCall);
            _callTimeoutDisposable?.Dispose();
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            _callEnded.OnNext(Unit.Default);
            ClearCalls();
        }

        /// <summary>
        /// Forwards the accept to the held CallKit call on iOS; if none is held, nothing happens.
        /// </summary>
        public void HandleAcceptCall()
        {
            _logger.Log("CallManager: HandleAcceptCall", LogLevel.Info, caller: nameof(HandleAcceptCall), category: LogCategory.SipCall);
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            _callKitCall?.Accept();
        }

        /// <summary>
        /// On iOS the CallKit call is told to ignore and the pair is cleared; elsewhere only
        /// CallEnded is published.
        /// </summary>
        public void HandleIgnoreCall()
        {
            _logger.Log("HandleIgnoreCall", LogLevel.Info, caller: nameof(HandleIgnoreCall), category: LogCategory.Other);
            if (Device.RuntimePlatform == Device.iOS)
            {
                _callKitCall?.Ignore();
                ClearCalls();
            }
            else
            {
                _callEnded.OnNext(Unit.Default);
            }
        }

        /// <summary>
        /// Passing false means the other side ended the call, which adds a toast telling the user
        /// so.
        /// </summary>
        public void HandleCancelCall(bool userCanceledCall = true)
        {
            _logger.Log("CallManager: HandleCancelCall", LogLevel.Info, caller: nameof(HandleCancelCall), category: LogCategory.SipCall);

            if (!userCanceledCall)
            {
                _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(_textProvider.Translate("ToastTextPartnerEndedCall")));
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Must run before ClearCalls, which nulls _callKitCall and would make the
                // published id null.
                _callCanceled.OnNext(_callKitCall?.CallId);
                ClearCalls();
            }
            else
            {
                _callEnded.OnNext(Unit.Default);
            }
        }

        private void ClearCalls()
        {
            // StackFrame(1) gives the immediate caller's method name, so the log shows which
            // action cleared the calls.
            _logger.Log("ClearCalls called by: " + new StackFrame(1).GetMethod()!.Name, LogLevel.Info, caller: nameof(ClearCalls), category: LogCategory.Other);
            // Once both are reset, the next SIP/CallKit pair starts fresh and NewCallkitCall stops
            // returning early.
            _callKitCall = null;
            _sipCall = null;
        }
    }
}
