/*
 * Wraps SIP clients behind one long-lived set of observable streams and builds the SDP bodies for
 * calls. Login creates a client through a factory resolved from the IoC container. It forwards
 * every event of that client into this service's subjects, so subscribers keep the same streams
 * across logins. Logout disposes the client, which ends its forwarding, and resets the status to
 * Disconnected. The offer, answer and early-media SDP builders all describe PCMU audio and H264
 * video on the client's local IPv4 address.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security;
using IPClient.Interfaces;
using MvvmCross;
using quadaRa.Core.Common;
using quadaRa.Core.Delegates;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Sip;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using LanteVio.Protocols.SDP;
using LanteVio.Protocols.SIP;
using static LanteVio.Protocols.SIP.SIPEvents;
using static quadaRa.Core.Services.Sip.SipService;

namespace quadaRa.Core.Services.Sip;

public partial class SipService : ISipService
{
    private readonly ILogger _logger;
    
    /// <summary>
    /// Holds the latest client status and starts as Disconnected; Logout sets it back so observers
    /// see a disconnect after the client is disposed.
    /// </summary>
    private readonly ReactiveProperty<SIPClient.Status> _onStatusChangedSubject;
    /// <summary>
    /// Behavior subjects are seeded with null or an empty tuple and replay their latest value to
    /// each new subscriber.
    /// </summary>
    private readonly BehaviorSubject<ISipOutgoingCall> _onAcceptSubject;
    private readonly Subject<(SIPCall, string, int)> _onDtmfSubject;
    private readonly Subject<(SIPCall, SDPPacket)> _onEarlyMediaSubject;
    private readonly BehaviorSubject<(ISipCall, SIPStatus, EndReason)> _onEndSubject;
    private readonly Subject<(SIPCall, string, string)> _onInfoSubject;
    private readonly BehaviorSubject<ISipIncomingCall> _onInviteSubject;
    private readonly BehaviorSubject<ISipIncomingCall> _onReInviteSubject;
    private readonly Subject<(string, LogLevels)> _onLogSubject;
    private readonly Subject<(SIPCall, string)> _onTextMessageSubject;

    public IReadOnlyReactiveProperty<SIPClient.Status> OnStatusChanged => _onStatusChangedSubject;

    public IObservable<ISipOutgoingCall> OnAccept => _onAcceptSubject;

    public IObservable<(SIPCall call, string key, int duration)> OnDtmf => _onDtmfSubject;

    public IObservable<(SIPCall call, SDPPacket sdp)> OnEarlyMedia => _onEarlyMediaSubject;

    /// <summary>
    /// Drops the seed value, whose call is null, so subscribers only see real call ends, although
    /// the most recent real end is replayed to each new subscriber.
    /// </summary>
    public IObservable<(ISipCall sipCall, SIPStatus status, EndReason endReason)> OnEnd =>
        _onEndSubject.Where(x => x.Item1 != null);

    public IObservable<(SIPCall call, string contentType, string body)> OnInfo => _onInfoSubject;

    /// <summary>
    /// WhereNotNull hides the null seed; after the first invite, each new subscriber immediately
    /// receives the most recent invite again.
    /// </summary>
    public IObservable<ISipIncomingCall> OnInvite => _onInviteSubject.WhereNotNull();

    public IObservable<ISipIncomingCall> OnReInvite => _onReInviteSubject.WhereNotNull();

    public IObservable<(string log, LogLevels level)> OnLog => _onLogSubject;

    public IObservable<(SIPCall, string)> OnTextMessage => _onTextMessageSubject;
    
    /// <summary>
    /// All subjects are created up front, so the public streams can be subscribed before any client
    /// logs in.
    /// </summary>
    public SipService(ILogger logger)
    {
        _logger = logger;
        _onStatusChangedSubject = new ReactiveProperty<SIPClient.Status>(SIPClient.Status.Disconnected, true);
        _onAcceptSubject = new BehaviorSubject<ISipOutgoingCall>(null);
        _onDtmfSubject = new Subject<(SIPCall, string, int)>();
        _onEarlyMediaSubject = new Subject<(SIPCall, SDPPacket)>();
        _onEndSubject = new BehaviorSubject<(ISipCall, SIPStatus, EndReason)>((null, SIPStatus.OK, EndReason.NoReason));
        _onInfoSubject = new Subject<(SIPCall, string, string)>();
        _onInviteSubject = new BehaviorSubject<ISipIncomingCall>(null);
        _onReInviteSubject = new BehaviorSubject<ISipIncomingCall>(null);
        _onLogSubject = new Subject<(string, LogLevels)>();
        _onTextMessageSubject = new Subject<(SIPCall, string)>();
    }
    
    public IObservable<ISipClient> Login(string hostname, int port, string username, SecureString password, string guid)
    {
        // The factory is resolved and called at once, when Login runs. Select subscribes to the
        // client and enables it only when the returned observable is subscribed, and repeats that
        // for every subscription.
        return Observable.Return(Mvx.IoCProvider.Resolve<LoginSipClientFactory>()(hostname, port, username, password, guid))
                         .Select((newSipClient) => {
                             try
                             {
                                 // Subscriptions are made before Enabled is set, so events raised
                                 // once the client starts are not missed.
                                 SubscribeToSipClient(newSipClient);
                                 newSipClient.Enabled = true;

                                 return newSipClient;
                             }
                             catch(Exception ex)
                             {
                                 // The exception is logged and rethrown, so the failure still
                                 // reaches the subscriber as OnError.
                                 _logger.LogException(ex);
                                 throw;
                             }
                         });
    }

    public void Logout(ISipClient client)
    {
        // A null client is accepted and the status is still reset; disposing ends the
        // subscriptions registered with DependsOn.
        if(client is not null)
            client.Dispose();
        _onStatusChangedSubject.Value = SIPClient.Status.Disconnected;
    }

    public ISipOutgoingCall Invite(ISipClient client, string remoteName, string userName, int? localAudioPort, int? localVideoPort, bool deleteAudio = false)
    {
        var sdp = GenerateSdp(GenerateSessionID(userName, new Random(DateTime.Now.Millisecond).Next().ToString(), client.LocalAddress), "Sip Call", client.LocalAddress, "0", localAudioPort, localVideoPort, deleteAudio);
        return new SipOutgoingCall(client.Invite(remoteName, sdp), sdp);
    }

    public SDPPacket GenerateAnswerSdp(ISipClient client, SDPPacket sdp, int? localAudioPort, int? localVideoPort, bool deleteAudio = false)
    {
        // An answer copies the offer's session id, name and version but advertises this client's
        // own address and ports.
        return GenerateSdp(sdp.SessionID, sdp.SessionName, client.LocalAddress, sdp.Version, localAudioPort, localVideoPort, deleteAudio);
    }

    public SDPPacket GenerateEarlyMediaSdp(ISipClient client, SDPPacket callSdp, int? localVideoPort)
    {
        // Video-only SDP that reuses the call's session fields; without a video port it has no
        // media sections at all.
        var sdp = new SDPPacket
        {
            Version = callSdp.Version,
            SessionID = callSdp.SessionID,
            SessionName = callSdp.SessionName,
            ConnectionInfo = $"IN IP4 {client.LocalAddress}",
            Time = "0 0",
        };

        if (localVideoPort.HasValue)
        {
            var videoMedia = new SDPPacket.MediaAttribute
            {
                MediaType = SDPPacket.MediaAttribute.Media.Video,
                Port = localVideoPort.Value,
                TransportType = SDPPacket.MediaAttribute.Transport.RTPAVP
            };
            // Dynamic payload type 99 is mapped to H264 with a 90000 Hz clock and offered
            // recvonly, so this side only receives video.
            videoMedia.CodecTypes.Add(99);
            videoMedia.Attributes.Add("rtpmap:99 H264/90000");
            videoMedia.Attributes.Add("recvonly");

            sdp.MediaAttributes.Add(videoMedia);
        }

        return sdp;
    }

    private string GenerateSessionID(string username, string sessionID, string hostAddress)
    {
        // Fields are separated by single spaces in the order username, session id, version,
        // network type, address type and address.
        return $"{username} {sessionID} {sessionID} IN IP4 {hostAddress}";
    }

    private SDPPacket GenerateSdp(string sessionID, string sessionName, string hostAddress, string version, int? localAudioPort, int? localVideoPort, bool deleteAudio = false)
    {
        var sdp = new SDPPacket
        {
            Version = version,
            SessionID = sessionID,
            SessionName = sessionName,
            ConnectionInfo = $"IN IP4 {hostAddress}",
            Time = "0 0"
        };

        // Audio is added before video, so when both ports are given the audio section comes first.
        if (localAudioPort.HasValue)
        {
            var audioMedia = new SDPPacket.MediaAttribute
            {
                MediaType = SDPPacket.MediaAttribute.Media.Audio,
                Port = localAudioPort.Value,
                TransportType = SDPPacket.MediaAttribute.Transport.RTPAVP
            };
            // Static RTP payload type 0 is PCMU at 8000 Hz.
            audioMedia.CodecTypes.Add(0);
            audioMedia.Attributes.Add("rtpmap:0 PCMU/8000");
            // With deleteAudio the audio section stays but is marked inactive, so no audio flows
            // in either direction; otherwise it is sendrecv.
            if (deleteAudio) audioMedia.Attributes.Add("inactive");
            else audioMedia.Attributes.Add("sendrecv");

            sdp.MediaAttributes.Add(audioMedia);
        }

        if (localVideoPort.HasValue)
        {
            var videoMedia = new SDPPacket.MediaAttribute
            {
                MediaType = SDPPacket.MediaAttribute.Media.Video,
                Port = localVideoPort.Value,
                TransportType = SDPPacket.MediaAttribute.Transport.RTPAVP
            };
            videoMedia.CodecTypes.Add(99);
            videoMedia.Attributes.Add("rtpmap:99 H264/90000");
            // Video is always offered recvonly, both in offers and in answers.
            videoMedia.Attributes.Add("recvonly");

            sdp.MediaAttributes.Add(videoMedia);
        }

        return sdp;
    }

    /// <summary>
    /// Passes the events of the client on to this service's streams until the client is disposed.
    /// </summary>
    private void SubscribeToSipClient(ISipClient client)
    {
        // Status, accept, end, invite and re-invite events go through handlers that wrap or store
        // them; DTMF, early media, info, log and text events are forwarded unchanged.
        client.CurrentStatus.Subscribe(sipClient_OnStatusChanged).DependsOn(client);
        client.OnAccept.Subscribe(sipClient_OnAccept).DependsOn(client);
        client.OnDtmf.Subscribe(_onDtmfSubject.OnNext).DependsOn(client);
        client.OnEarlyMedia.Subscribe(_onEarlyMediaSubject.OnNext).DependsOn(client);
        client.OnEnd.Subscribe(sipClient_OnEnd).DependsOn(client);
        client.OnInfo.Subscribe(_onInfoSubject.OnNext).DependsOn(client);
        client.OnInvite.Subscribe(sipClient_OnInvite).DependsOn(client);
        client.OnReInvite.Subscribe(sipClient_OnReInvite).DependsOn(client);
        client.OnLog.Subscribe(_onLogSubject.OnNext).DependsOn(client);
        client.OnTextMessage.Subscribe(_onTextMessageSubject.OnNext).DependsOn(client);
    }

    private void sipClient_OnStatusChanged(SIPClient.Status obj)
    {
        _onStatusChangedSubject.Value = obj;
    }

    private void sipClient_OnAccept((SIPCallOutgoing, SDPPacket) args)
    {
        // Wraps the raw outgoing call and its answer SDP so OnAccept emits the service's call
        // type.
        _onAcceptSubject.OnNext(new SipOutgoingCall(args.Item1, args.Item2));
    }

    private void sipClient_OnEnd((SIPCall, SIPStatus, EndReason) args)
    {
        // The wrapper is never null, so every real call end passes the OnEnd filter.
        _onEndSubject.OnNext((new SipCall(args.Item1, null), args.Item2, args.Item3));
    }

    private void sipClient_OnInvite((SIPCallIncomming call, SDPPacket sdp) args)
    {
        // Wraps the raw incoming call with its offer SDP before publishing it on OnInvite.
        _onInviteSubject.OnNext(new SipIncomingCall(args.call, args.sdp));
    }

    private void sipClient_OnReInvite((SIPCallIncomming call, SDPPacket sdp) args)
    {
        _onReInviteSubject.OnNext(new SipIncomingCall(args.call, args.sdp));
    }

    /// <summary>
    /// Plain settable property bag implementing IGatewayInfo, with no logic of its own.
    /// </summary>
    private class GatewayInfo : IGatewayInfo
    {
        public string ExternalAddress { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public string SoftwareVersion { get; set; }
        public string MacAddress { get; set; }
        public string UnitId { get; set; }
        public bool DemoMode { get; set; }
    }
}
