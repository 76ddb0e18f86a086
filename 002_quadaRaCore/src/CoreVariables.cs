/*
 * Supplies fixed timeouts, intervals and limits through IVariables; each expression-bodied getter
 * returns the same constant on every read, so nothing here changes at run time. Only the two
 * volume multipliers are abstract, so a derived class must supply them before any instance exists.
 */
using System;

namespace quadaRa.Core
{
    public abstract class CoreVariables : IVariables
    {
        public TimeSpan IncomingCallTimeout => TimeSpan.FromSeconds(30);
        public TimeSpan CallListRefreshInterval => TimeSpan.FromSeconds(60);
        public TimeSpan DomainPropertyThrottleTimeSpan => TimeSpan.FromSeconds(2);
        public TimeSpan LoginPropertiesThrottleTimeSpan => TimeSpan.FromSeconds(2);
        public TimeSpan WatchDoorVideoTimeout => TimeSpan.FromSeconds(10);
        public TimeSpan SipRetryTimeout => TimeSpan.FromSeconds(15);
        public TimeSpan SipRetryDelay => TimeSpan.FromSeconds(1);
        public TimeSpan EarlyMediaTimeout => TimeSpan.FromSeconds(10);
        public TimeSpan WatchDoorAcceptTimeout => TimeSpan.FromSeconds(5);
        public TimeSpan GatewaySearchTimeout => TimeSpan.FromSeconds(10);
        public TimeSpan VideoPageMinShowTime => TimeSpan.FromSeconds(1);
        /// <summary>
        /// The only value given in minutes: one minute, six times WatchDoorVideoTimeout.
        /// </summary>
        public TimeSpan MaxWatchDoorOpenTime => TimeSpan.FromMinutes(1);
        public TimeSpan DefaultAPICallTimeout => TimeSpan.FromSeconds(10);
        public TimeSpan DefaultAPIRetryDelay => TimeSpan.FromSeconds(1);
        /// <summary>
        /// A message count rather than a duration.
        /// </summary>
        public int MaxNumberOfLogMessages => 1000;
        /// <summary>
        /// Given in hours, so this poll runs far less often than ShipmentPollInterval's ten
        /// seconds.
        /// </summary>
        public TimeSpan MessagesPollInterval => TimeSpan.FromHours(1);
        public TimeSpan ShipmentPollInterval => TimeSpan.FromSeconds(10);
        public TimeSpan FloorBellRingTime => TimeSpan.FromSeconds(10);
        public TimeSpan CompatibilityCheckDelay => TimeSpan.FromSeconds(3);
        public TimeSpan LoginTimeout => TimeSpan.FromSeconds(30);
        public TimeSpan ConnectionCheckInterval => TimeSpan.FromSeconds(15);
        public TimeSpan TutorialNavigationDelay => TimeSpan.FromSeconds(3);
        public bool LogMemberFileLine => false;

        /// <summary>
        /// Along with PhoneSpeakerVolumeMultiplier, left for each concrete subclass to set.
        /// </summary>
        public abstract float HandsFreeVolumeMultiplier { get; }

        public abstract float PhoneSpeakerVolumeMultiplier { get; }
    }
}
