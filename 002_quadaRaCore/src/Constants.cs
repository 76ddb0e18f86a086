/*
 * Holds app-wide settings: size and time units, audio packet and jitter values, logging, HTTP and
 * SIP timeouts and ports, connection retry intervals, navigation option keys and an SDP body
 * template. Most are compile-time constants. NewLogFileEachStart and EarlyMediaString are plain
 * static fields and can be changed at run time, while U, the colors and the TimeSpans are static
 * readonly.
 */
using System;
using System.Reactive;
using Xamarin.Forms;

namespace quadaRa.Core
{
    public static class Constants
    {
        public const int KB = 1024;
        /// <summary>
        /// Equals KB * KB, that is 1024 * 1024.
        /// </summary>
        public const int MB = 1048576;
        /// <summary>
        /// One second in milliseconds, so values built from it are millisecond counts, e.g. 4 *
        /// Second = 4000.
        /// </summary>
        public const int Second = 1000;
        /// <summary>
        /// At 8000 samples per second and one byte per sample, 8000 / 1000 gives 8 bytes per
        /// millisecond, so a 160-byte packet holds 160 / 8 = 20 ms of audio.
        /// </summary>
        public const int BytesPerMilliSecond = 8;

        public const int AudioPacketDataSize = 160;
        public const byte AudioSilenceByte = 255;
        public const float AudioSilenceFloat = 0f;
        public const int VoipAudioSampleRate = 8000;

        public const int ButtonVibrationTime = 100;

        public static readonly Unit U = Unit.Default;

        public const string LogExtension = ".txt";
        public static bool NewLogFileEachStart = true;
        public const string DateFormat = "dd/MM/yyyy HH:mm:ss";
        /// <summary>
        /// 5 * 1048576 = 5242880 bytes.
        /// </summary>
        public const int MaxLogSendSize = 5 * MB;

        public const int PushTokenUpdateTryCount = 5;
        public const string GatewayIpStringReplacement = "gatewayip";

        public const int DefaultHttpClientTimeout = 4 * Second;
        public const int DefaultCachingTimeInDays = 7;

        public const string CacheApplicationName = "de.meltenex_talretia.quadara2";

        public const string GalreRoDomainEnding = ".portal.example";
        public const string DefaultMeltenexDomainEnding = ".devices.portal.example";
        /// <summary>
        /// 8 * Second = 8000 ms.
        /// </summary>
        public const int DefaulSipClientRequestTimeout = 8 * Second;
        public const int DefaulSipClientTimeout = -1;
        public const bool DefaultUsePermamentTcpConnection = true;
        public const int DefaultApiPort = 80;
        public const int SslApiPort = 443;
    

        public const int DefaultSipPort = 5060;
        public const int SslSipPort = 5061;
        public const int EarlyMediaDefaultSdpPort = 5550;
        public const int JitterDelay = 10;
        public const int JitterMaxSize = 128;
        public const bool JitterPlaySilence = true;

        public static readonly Color ColorForError = Color.Red;
        public static readonly Color ColorForSuccess = Color.Green;

        public static readonly TimeSpan PushTokenUpdateTryDelay = TimeSpan.FromMilliseconds(1000);
        public static readonly TimeSpan StartLoginRetryInterval = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan InitialConnectionTimeout = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan ConnectionStatusCheckInterval = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan LongConnectionStatusCheckInterval = TimeSpan.FromSeconds(30);

        public const string NavigationCommand = "NavigationCommand";
        public const string ClearStackOption = "ClearStack";
        public const string ClearStackUntil = "ClearStackUntil";

        public const string DemoGatewayDomain = "1.devices.portal.example";
        public const string MedienkopplerGatewayDomain = "192.168.80.152:5000";
        public const string FeedbackEmail = "development@vendor.example";

        public const int MaxAccountAmount = 3;
        /// <summary>
        /// An SDP body whose origin and connection lines hold the token gatewayip, the same text as
        /// GatewayIpStringReplacement, and whose video media line uses port 5550, the value of
        /// EarlyMediaDefaultSdpPort.
        /// </summary>
        public static string EarlyMediaString = "v=0\r\no=sip 1247 1247 IN IP4 gatewayip\r\ns=Talk\r\nc=IN IP4 gatewayip\r\nt=0 0\r\nm=video 5550 RTP/AVP 99\r\na=rtpmap:99 H264/90000\r\na=sendonly\r\n";

    }
}
