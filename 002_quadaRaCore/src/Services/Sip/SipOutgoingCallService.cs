/*
 * Places outgoing video-only SIP calls to a named camera. The invite advertises the ports of a
 * freshly resolved RTP session. That session is initialised from the answer SDP once the matching
 * accept arrives within WatchDoorVideoTimeout. The matching end event either completes the
 * observable or fails it with SipWatchdoorCallException. Disposing the subscription ends the call
 * and disposes the RTP session, which belongs to this call alone.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MvvmCross;
using MvvmCross.Exceptions;
using quadaRa.Core.Models;
using quadaRa.Core.Services.Api;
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
    public class SipOutgoingCallService : ISipOutgoingCallService
    {
        private readonly ISipService _sipService;
        private readonly ILogger _logger;
        private readonly IVariables _variables;

        public SipOutgoingCallService(
            ILogger logger,
            ISipService sipService,
            IVariables variables
        )
        {
            _sipService = sipService;
            _logger = logger;
            _variables = variables;
        }

        public IObservable<Unit> StartCall(IAccount account, string camera)
        {
            return new TaskObservable(h => {
                try
                {
                    var rtpSession = Mvx.IoCProvider.Resolve<IRtpSession>();
                    // The invite drops audio, so only the video port is actually negotiated.
                    var outgoingCall = _sipService.Invite(account.SipClient, camera, account.Username, rtpSession.AudioPort, rtpSession.VideoPort, deleteAudio: true);
                    _sipService.OnAccept
                        .Where(x => x != null && x.CallID == outgoingCall.CallID)
                        .Take(1)
                        .Timeout(_variables.WatchDoorVideoTimeout)
                        .LogError(_logger, ex => "ERROR: " + ex.ToLongString())
                        .Subscribe(x => {
                            try
                            {
                                var sdp = Rtp_SDPPacket.Parse(x.Sdp);
                                var videoSyncSource = rtpSession.TryGetSyncSource(sdp, Rtp_SDPPacket.MediaAttribute.Media.Video);
                                rtpSession.Init(sdp, hasAudio: false, videoSyncSource: videoSyncSource);
                            }
                            catch (Exception e)
                            {
                                h.Fail(e);
                            }
                        }, e => { h.Fail(e); })
                        .DependsOn(h);

                    _sipService.OnEnd
                        .Where(x => x.Item1 != null && x.Item1.CallID == outgoingCall.CallID)
                        .Take(1)
                        .Subscribe(x =>
                        {
                            // A call that ends with SIPStatus.OK completes normally. Any other
                            // status fails with an exception that carries the status and end
                            // reason.
                            if (x.Item2 == SIPStatus.OK)
                            {
                                h.Complete();
                            }
                            else
                            {
                                h.Fail(new SipWatchdoorCallException(x.Item2, x.Item3, $"Outgoing call ended. Reason: {x.Item2} -> {x.Item1}"));
                            }
                        })
                        .DependsOn(h);

                    // The disposal action always disposes the RTP session through finally, even
                    // when EndCall throws and h fails.
                    Disposable
                        .Create(() =>
                        {
                            try
                            {
                                outgoingCall.EndCall();
                                h.Complete();
                            }
                            catch (Exception e)
                            {
                                h.Fail(e);
                            }
                            finally
                            {
                                rtpSession.Dispose();
                            }
                        })
                        .DependsOn(h);
                }
                catch (Exception e)
                {
                    // This catch covers failures while resolving the RTP session or sending the
                    // invite; later failures arrive through the subscriptions above.
                    _logger.Log($"Could not start call: {e}", Models_Logger_LogLevel.Error, category: Models_Logger_LogCategory.SipCall);
                    h.Fail(e);
                }
            });
        }
    }

    /// <summary>
    /// Carries the SIP status and end reason of a failed outgoing call, so callers can react to
    /// them without parsing the message.
    /// </summary>
    public class SipWatchdoorCallException : Exception
    {
        public SipWatchdoorCallException(SIPStatus status, SIPEvents.EndReason reason, string message) : base(message)
        {
            this.Status = status;
            this.Reason = reason;
        }

        public SIPStatus Status { get; }
        public SIPEvents.EndReason Reason { get; }
    }
}
