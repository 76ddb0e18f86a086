/*
 * Configuration contract for tuning values read across the app: call and watch-door timeouts, SIP
 * retry timing, API call timeout and retry delay, polling and refresh intervals, throttle windows
 * for property changes, log size limits, speaker volume multipliers and a tutorial navigation
 * delay. Most values are TimeSpans; MaxNumberOfLogMessages is a count, the two multipliers are
 * floats and LogMemberFileLine is a flag.
 */
using System;

namespace quadaRa.Core
{
    public interface IVariables
    {
        TimeSpan IncomingCallTimeout { get; }
        TimeSpan CallListRefreshInterval { get; }
        bool LogMemberFileLine { get; }
        TimeSpan DomainPropertyThrottleTimeSpan { get; }
        TimeSpan LoginPropertiesThrottleTimeSpan { get; }
        TimeSpan WatchDoorVideoTimeout { get; }
        TimeSpan SipRetryTimeout { get; }
        TimeSpan SipRetryDelay { get; }
        TimeSpan EarlyMediaTimeout { get; }
        TimeSpan WatchDoorAcceptTimeout { get; }
        TimeSpan GatewaySearchTimeout { get; }
        TimeSpan VideoPageMinShowTime { get; }
        TimeSpan MaxWatchDoorOpenTime { get; }
        TimeSpan DefaultAPICallTimeout { get; }
        TimeSpan DefaultAPIRetryDelay { get; }
        int MaxNumberOfLogMessages { get; }
        float HandsFreeVolumeMultiplier { get; }
        float PhoneSpeakerVolumeMultiplier { get; }
        TimeSpan MessagesPollInterval { get; }
        TimeSpan ShipmentPollInterval { get; }
        TimeSpan FloorBellRingTime { get; }
        TimeSpan CompatibilityCheckDelay { get; }
        TimeSpan LoginTimeout { get; }
        TimeSpan ConnectionCheckInterval { get; }
        TimeSpan TutorialNavigationDelay { get; }
    }
}
