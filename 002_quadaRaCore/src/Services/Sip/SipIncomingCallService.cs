/*
 * Handles incoming SIP calls from the moment they are offered until they end. StartEarlyMedia
 * shows video before the call is answered: gateways get their video through the door-call API, and
 * media couplers get a SIP session-progress answer. AcceptIncomingCall sets up RTP, answers the
 * call, and waits for a hangup. The fields _rtpSession and _sipClient are shared across calls. The
 * SIP early-media path and AcceptIncomingCall set them, the re-invite handler in the constructor
 * reads them, and ClearSession resets them. Each returned observable completes with a
 * CallEndReason from a remote end, a loss of registration, a local hangup or a decline.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using MvvmCross;
using quadaRa.Core.Models.Sip;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Rtp;
using quadaRa.Core.Utils;
using LanteVio.Protocols.SDP;
using LanteVio.Protocols.SIP;
using Models_Logger_LogCategory = quadaRa.Core.Models.Logger.LogCategory;
using Models_Logger_LogLevel = quadaRa.Core.Models.Logger.LogLevel;
using Rtp_SDPPacket = LanteVio.Protocols.SDP.SDPPacket;

namespace quadaRa.Core.Services.Sip
{
    public class SipIncomingCallService : ISipIncomingCallService
    {
        private readonly ILogger _logger;
        private readonly ISipService _sipService;
        private readonly IDoorCallApiService _doorCallApi;

        private IRtpSession? _rtpSession;
        private ISipClient? _sipClient;

        /// <summary>
        /// Incoming invites are passed straight through from the SIP service, with no filtering.
        /// </summary>
        public IObservable<ISipIncomingCall> OnReceiveIncomingCall => _sipService.OnInvite;
        /// <summary>
        /// The re-invite handler only answers calls whose CallID equals this value, and this class
        /// never assigns it, so callers must set it for re-invites to be answered.
        /// </summary>
        public string? LastCallIDReceived { get; set; }

        public SipIncomingCallService(
            ILogger logger,
            ISipService sipService,
            IDoorCallApiService doorCallApi
        )
        {
            _logger = logger;
            _sipService = sipService;
            _doorCallApi = doorCallApi;

            // Null re-invites are dropped, and the rest are handled on the task pool. The answer
            // reuses the current _rtpSession ports and _sipClient, so the remote side keeps
            // sending to the same RTP session.
            _sipService.OnReInvite
                .WhereNotNull()
                .LogOnNext(_logger, call => $">reinvite in IncomingCallService: {call.CallID}<")
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Where(call => call.CallID == LastCallIDReceived)
                .Subscribe(call => {
                    var sdp = _sipService.GenerateAnswerSdp(_sipClient, Rtp_SDPPacket.Parse(call.Sdp), _rtpSession.AudioPort, _rtpSession.VideoPort);
                    call.Accept(sdp);
                    _logger.Log($"ReInvite was handled", Models_Logger_LogLevel.Info, category: Models_Logger_LogCategory.SipCall);
                });
        }

        #region api-interface

        /// <summary>
        /// If the call is already active, the observable completes at once with CallAlreadyTaken
        /// and registers nothing. Otherwise the device type picks the media path, and any other
        /// device type fails with InvalidProgramException.
        /// </summary>
        public IObservable<CallEndReason> StartEarlyMedia(IAccount account, ISipIncomingCall call, CancellationToken declineToken)
        {
            return new TaskObservable<CallEndReason>(h => {
                if (call.IsActive)
                {
                    h.Complete(CallEndReason.CallAlreadyTaken);
                    return;
                }

                // The end and status subscriptions are registered before media setup, so a remote
                // end or a loss of registration during setup still completes the observable.
                RegisterSipServiceSubscriptions(h, call);

                try
                {
                    if (account.GatewayDeviceType.IsGateway())
                    {
                        StartEarlyMediaViaApi(account, call, h);
                    }
                    else if (account.GatewayDeviceType.IsMediaCoupler())
                    {
                        StartEarlyMediaViaSip(account, call, h);
                    }
                    else
                    {
                        h.Fail(new InvalidProgramException($"unknown SIP device type {account.GatewayDeviceType}"));
                    }

                    // The disposal action ends the call, clears the shared session and completes
                    // with Ignored. It is bound to declineToken rather than run here.
                    Disposable
                        .Create(() =>
                        {
                            call.EndCall();
                            ClearSession();
                            h.Complete(CallEndReason.Ignored);
                        })
                        .DependsOn(declineToken);
                }
                catch (Exception e)
                {
                    // Only synchronous failures land here. Failures inside the API subscription
                    // reach h.Fail from their own handlers.
                    _logger.Log($"failed to StartEarlyMedia: {e}", Models_Logger_LogLevel.Error);
                    ClearSession();
                    h.Fail(e);
                }
            });
        }

        /// <summary>
        /// The RTP session here is a local variable bound to h, not _rtpSession. ClearSession
        /// therefore does not dispose it, and AcceptIncomingCall will resolve a new session for the
        /// same call.
        /// </summary>
        private void StartEarlyMediaViaApi(IAccount account, ISipIncomingCall call, TaskObservable<CallEndReason>.IResultHandler<CallEndReason> h)
        {
            var rtpSession = Mvx.IoCProvider.Resolve<IRtpSession>().DependsOn(h);
            var sdp = Rtp_SDPPacket.Parse(call.Sdp);
            // Sync sources are read from the call's own SDP. They decide below whether that SDP or
            // the SDP returned by the API is used for Init.
            var videoSyncSource = rtpSession.TryGetSyncSource(sdp, Rtp_SDPPacket.MediaAttribute.Media.Video);
            var audioSyncSource = rtpSession.TryGetSyncSource(sdp, Rtp_SDPPacket.MediaAttribute.Media.Audio);

            // get allways from api, since call.Sdp may be sdp "1" (from ca001, some hardknocks)
            var subscription = _doorCallApi.GetEarlyMediaSdp(account, account.SipClient?.LocalAddress, rtpSession.VideoPort)
                .Subscribe(earlyMediaSdp =>
                {
                    try
                    {
                        // If the call's SDP has a video sync source, it is used with both sources;
                        // otherwise the session is built from the API's SDP alone.
                        if (videoSyncSource != null)
                        {
                            rtpSession.Init(sdp, hasAudio: false, audioSyncSource: audioSyncSource, videoSyncSource: videoSyncSource);
                        }
                        else
                        {
                            rtpSession.Init(Rtp_SDPPacket.Parse(earlyMediaSdp), hasAudio: false);
                        }
                    }
                    catch (Exception e)
                    {
                        h.Fail(e);
                    }
                }, e => { h.Fail(e); });

            subscription.DependsOn(h);
        }

        /// <summary>
        /// Any previous _rtpSession is disposed and replaced. The new session stays in the field so
        /// that AcceptIncomingCall reuses it instead of resolving another one.
        /// </summary>
        private void StartEarlyMediaViaSip(IAccount account, ISipIncomingCall call, TaskObservable<CallEndReason>.IResultHandler<CallEndReason> h)
        {
            try
            {
                var incomingCallSdp = Rtp_SDPPacket.Parse(call.Sdp);
                var payloads = incomingCallSdp.FindH264PayloadType();
                // If the SDP has no H.264 payload entry, either null or empty, the code falls back
                // to payload type 99.
                var payloadType = payloads != null && payloads.Any() ? payloads.First().Key : 99;

                _rtpSession?.Dispose();
                _rtpSession = Mvx.IoCProvider.Resolve<IRtpSession>();
                var videoSyncSource = _rtpSession.TryGetSyncSource(incomingCallSdp, Rtp_SDPPacket.MediaAttribute.Media.Video);
                _rtpSession.TryGetSyncSource(incomingCallSdp, Rtp_SDPPacket.MediaAttribute.Media.Audio);
                _rtpSession.Init(incomingCallSdp, hasAudio: false, videoSyncSource: videoSyncSource);

                var port = incomingCallSdp.FindVideoPort(payloadType);
                // Audio is removed from the answer, so the session progress advertises video only,
                // matching the hasAudio: false used in Init.
                var sdpPacket = _sipService.GenerateAnswerSdp(account.SipClient, incomingCallSdp, _rtpSession.AudioPort, _rtpSession.VideoPort, deleteAudio: true);
                call.SendSessionProgress(sdpPacket);
            }
            catch (Exception e)
            {
                // Failures are handled here and never reach StartEarlyMedia's catch; the shared
                // session is cleared first.
                ClearSession();
                h.Fail(e);
            }
        }

        /// <summary>
        /// If the call is already active, setup is skipped and only the hangup wait is installed. A
        /// session left by SIP early media is reused and is not bound to h, unlike one resolved
        /// here.
        /// </summary>
        public IObservable<CallEndReason> AcceptIncomingCall(IAccount account, ISipIncomingCall call, IObservable<Unit> onHangup)
        {
            return new TaskObservable<CallEndReason>(h => {
                try
                {
                    if (!call.IsActive)
                    {
                        RegisterSipServiceSubscriptions(h, call);
                        _sipClient = account.SipClient;

                        if (_rtpSession == null)
                        {
                            _rtpSession = Mvx.IoCProvider.Resolve<IRtpSession>().DependsOn(h);
                        }

                        try
                        {
                            var sdp = Rtp_SDPPacket.Parse(call.Sdp);
                            var videoSyncSource = _rtpSession.TryGetSyncSource(sdp, Rtp_SDPPacket.MediaAttribute.Media.Video);
                            var audioSyncSource = _rtpSession.TryGetSyncSource(sdp, Rtp_SDPPacket.MediaAttribute.Media.Audio);
                            // Unlike early media, audio follows call.HasAudio.
                            _rtpSession.Init(sdp, call.HasAudio, audioSyncSource, videoSyncSource);
                        }
                        catch (Exception e)
                        {
                            _logger.Log($"failed to start RTP-Session: {e}", Models_Logger_LogLevel.Error, category: Models_Logger_LogCategory.RTPInfo);
                            // The exception is rethrown so the outer catch ends the call, clears
                            // the session and fails h.
                            throw;
                        }

                        try
                        {
                            call.Accept(_sipService.GenerateAnswerSdp(account.SipClient, Rtp_SDPPacket.Parse(call.Sdp), _rtpSession.AudioPort, _rtpSession.VideoPort));
                        }
                        catch (Exception e)
                        {
                            _logger.Log($"failed to accept: {e}", Models_Logger_LogLevel.Error);
                            ClearSession();
                            throw;
                        }
                    }

                    // Only the first hangup signal is handled; it ends the call, clears the
                    // session and completes with Hangup.
                    onHangup
                        .FirstAsync()
                        .Subscribe(_ =>
                        {
                            try
                            {
                                call.EndCall();
                                ClearSession();
                                h.Complete(CallEndReason.Hangup);
                            }
                            catch (Exception e)
                            {
                                _logger.LogException(e);
                                ClearSession();
                                h.Fail(e);
                            }
                        }).DependsOn(h);
                }
                catch (Exception e)
                {
                    // If EndCall itself throws, h fails with that second exception and the
                    // original one is only logged.
                    _logger.LogException(e);

                    try
                    {
                        call.EndCall();
                        ClearSession();
                        h.Fail(e);
                    }
                    catch (Exception ee)
                    {
                        ClearSession();
                        h.Fail(ee);
                    }
                }
            });
        }

        #endregion

        #region private

        /// <summary>
        /// ClearSession can run from several paths for the same call, and repeating it is harmless
        /// because the field is null-checked and then nulled.
        /// </summary>
        private void ClearSession()
        {
            _rtpSession?.Dispose();
            _rtpSession = null;
            _sipClient = null;
        }

        private void RegisterSipServiceSubscriptions(TaskObservable<CallEndReason>.IResultHandler<CallEndReason> handler, ISipIncomingCall call)
        {
            // Only the first OnEnd for this CallID counts. A Normal end reason maps to
            // RemoteHangup and every other reason maps to FailedToAnswer.
            _sipService.OnEnd
                .FirstAsync(x => x.Item1.CallID == call.CallID)
                .LogOnNext(null, x => $"ON END was called with CallID: {x.Item1.CallID} and Status: {x.Item2}")
                .Subscribe(x =>
                {
                    ClearSession();
                    handler.Complete(x.Item3 == SIPEvents.EndReason.Normal
                        ? CallEndReason.RemoteHangup
                        : CallEndReason.FailedToAnswer);
                })
                .DependsOn(handler);

            // The first status other than Registered, such as a drop after registration, ends the
            // call with LostConnection.
            _sipService.OnStatusChanged
                .FirstAsync(x => x != SIPClient.Status.Registered)
                .LogOnNext(_logger, "SipClient lost connection. ending call ...")
                .Subscribe(x =>
                {
                    ClearSession();
                    handler.Complete(CallEndReason.LostConnection);
                })
                .DependsOn(handler);
        }
        #endregion
    }
}
