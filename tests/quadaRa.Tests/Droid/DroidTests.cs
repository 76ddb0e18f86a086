/*
 * Runs the Android head of the app in the test process and checks its services, page choice, audio
 * and video. DroidApp starts the app once per process, so all these tests share one container and
 * one data folder. The tests check the registrations needed by the activity and the app, the pages
 * chosen for portrait and landscape, and that PCMU RTP packets played by the audio output show up
 * as decoded samples in the recorded track. They also check that H264 units fed to the decoder
 * produce frames on the renderer's surface texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Android;
using Android.App;
using Android.Graphics;
using LanteVio.Protocols.RTP;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using quadaRa.Core.Delegates;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Standalone;
using quadaRa.Core.Services.Video;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Views;
using quadaRa.Droid;
using quadaRa.Droid.Services.ActivityHelper;
using quadaRa.Droid.Services.PushNotification;
using Xunit;
using Pages = quadaRa.Core.Pages;

namespace quadaRa.Tests.Droid
{
    /// <summary>
    /// The app on the Android stand-in, set up once the way the boot receiver and the push service
    /// start it: Forms.Init, then the MvvmCross setup singleton running 003's Setup.
    /// </summary>
    internal static class DroidApp
    {
        /// <summary>
        /// Lazy runs this body once, even when tests ask for it from several threads; later Start
        /// calls reuse the same app.
        /// </summary>
        private static readonly Lazy<bool> Started = new Lazy<bool>(() =>
        {
            var folder = Directory.CreateTempSubdirectory("quadaRa-droid-").FullName;
            AndroidHost.DataFolder = folder;
            AndroidHost.AssetsFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
            // The same folder is also given through QUADARA_DATA_DIR.
            Environment.SetEnvironmentVariable("QUADARA_DATA_DIR", folder);
            Xamarin.Forms.Forms.Init(Application.Context, null);
            GC.KeepAlive(typeof(Setup));
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(Application.Context).EnsureInitialized();
            return true;
        });

        public static void Start() => _ = Started.Value;

        /// <summary>
        /// Polls up to 200 times 50 ms, about 10 seconds, then returns one last check of the
        /// condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }
    }

    [Collection("Core")]
    public class DroidTests
    {
        [Fact]
        public void SetupRegistersEveryServiceTheActivityAndTheAppResolve()
        {
            DroidApp.Start();

            // Collects every listed type that fails to resolve or resolves to null, so a failing
            // assert lists them.
            var resolved = new[]
            {
                // FormsActivity
                typeof(ILogger), typeof(IMvxMessenger), typeof(ISettingsService), typeof(IBackgroundService), typeof(IPushNotificationService),
                typeof(IActivityHelperService), typeof(ICallManager), typeof(FcmPushNotificationInfoService), typeof(IMvxNavigationService),
                // CoreApp
                typeof(ISelfSignedCertificateValidationService), typeof(ILoginWhenAppComesToForeground), typeof(IShipmentNotificationHandler),
                typeof(IStatusNotificationHandler), typeof(IDorviLix), typeof(IMvxViewModelTypeFinder)
            }.Where(type => !Mvx.IoCProvider.TryResolve(type, out var service) || service == null);

            Assert.Empty(resolved);
        }

        [Fact]
        public void APortraitPhoneGetsThePortraitPagesAndLandscapeTheLandscapeOnes()
        {
            DroidApp.Start();
            var views = Mvx.IoCProvider.Resolve<IDorviLix>();

            // The setup chooses PhonePortrait as its current layout.
            Assert.Equal(UIType.PhonePortrait, views.DeviceAndOrientation);
            Assert.Equal(new[] { typeof(Pages.CallPage), typeof(Pages.CallDetailPage), typeof(Pages.WatchDoorPage) },
                new[] { typeof(CallViewModel), typeof(CallDetailViewModel), typeof(WatchDoorViewModel) }.Select(vm => views.GetViewType(vm, views.DeviceAndOrientation)));
            // The same view model gets its landscape page when asked for PhoneLandscape.
            Assert.Equal(typeof(Pages.Landscape.CallPageLandscape), views.GetViewType(typeof(CallViewModel), UIType.PhoneLandscape));
        }

        [Fact]
        public void AudioOutputPlaysRtpMuLawPacketsIntoTheTrack()
        {
            DroidApp.Start();
            Mvx.IoCProvider.Resolve<ISettingsService>().CurrentSettings.CurrentAudioSettings.TalkVolume = 1;
            Mvx.IoCProvider.Resolve<ICallControlService>().ChangeSpeaker(SpeakerMode.PhoneSpeaker);
            // 3200 mu-law samples of a sine with a 20-sample period and amplitude 8000, which at
            // 8000 Hz is 0.4 seconds of a 400 Hz tone.
            var tone = Enumerable.Range(0, 3200).Select(i => MuLawEncoder.MuLawEncode((short)(8000 * Math.Sin(i * Math.PI / 10)))).ToArray();
            // Decoding yields 16-bit samples, so each mu-law byte becomes 2 bytes.
            var expected = new byte[tone.Length * 2];
            MuLawDecoder.MuLawDecode(tone, expected, 1);

            using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var receiver = Mvx.IoCProvider.Resolve<BufferedRtpReceiverFactory>()(socket, RTPPacket.PayloadType.PCMU_8000kbit, 160);
            // Subscribing starts the reception of packets from the socket.
            using var receiving = receiver.Start().Subscribe();
            // The reader hands on each dequeued packet, or null when none is waiting.
            var reader = new AudioReader(() => receiver.Dequeue(out var data) ? data : null);
            Mvx.IoCProvider.Resolve<IAudioOutputService>().PlayMulawPackets(reader);

            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var sender = Mvx.IoCProvider.Resolve<RtpSenderFactory>()(client, (IPEndPoint)socket.Client.LocalEndPoint, RTPPacket.PayloadType.PCMU_8000kbit);
                // 20 packets of 160 samples; 160 samples at 8000 Hz are 20 ms, so the sleep sends
                // them at real-time pace.
                foreach (var payload in tone.Chunk(160))
                {
                    sender.Send(payload);
                    Thread.Sleep(20);
                }
            }

            // The newest track recording in the data folder's sound directory.
            var wav = Directory.GetFiles(System.IO.Path.Combine(AndroidHost.DataFolder, "sound"), "audiotrack-*.wav").OrderBy(File.GetCreationTimeUtc).Last();
            // Waits until the first 1600 decoded bytes, 800 samples or 100 ms of the tone, appear
            // in the file after its header.
            Assert.True(DroidApp.WaitFor(() => Contains(File.ReadAllBytes(wav).Skip(44).ToArray(), expected.Take(1600).ToArray())));
            reader.Dispose();
        }

        [Fact]
        public void MediaViewRendererDecodesTheH264UnitsOntoItsSurface()
        {
            DroidApp.Start();
            var sps = new byte[] { 0x67, 0x42, 0xC0, 0x0A, 0xDA, 0x0B, 0x13, 0x90 }; // baseline, 176 x 144
            var pps = new byte[] { 0x68, 0xCE, 0x38, 0x80 };
            var decoder = Mvx.IoCProvider.Resolve<IVideoDecodeService>();
            // The subscription keeps decoded frames flowing while the packets are fed in.
            using var frames = decoder.FrameDecoded.Subscribe();
            var renderer = (MediaViewRenderer)Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(new MediaView(), Application.Context);
            var texture = new SurfaceTexture(0);
            // The surface is handed to the renderer at the stream's size before any packet
            // arrives.
            renderer.OnSurfaceTextureAvailable(texture, 176, 144);

            var packets = new Subject<RTPPacket>();
            using (decoder.DecodeH264Packets(packets))
            {
                ushort sequence = 0;
                // Five rounds of the three units, each in its own RTP packet with a rising
                // sequence number and payload type 99.
                foreach (var nal in Enumerable.Range(0, 5).SelectMany(_ => new[] { sps, pps, new byte[] { 0x65, 0x88, 0x84 } }))
                    packets.OnNext(new RTPPacket { SequenceNumber = sequence++, Payload = (RTPPacket.PayloadType)99, Data = nal });

                // At least three frames must reach the texture within WaitFor's 10 seconds.
                Assert.True(DroidApp.WaitFor(() => texture.FrameCount >= 3));
            }
            Assert.Equal((176, 144), (texture.FrameWidth, texture.FrameHeight));
            renderer.Dispose();
        }

        private static bool Contains(byte[] data, byte[] part)
        {
            // Steps by 2 so that matches start only on 16-bit sample boundaries.
            for (var i = 0; i + part.Length <= data.Length; i += 2)
                if (data.AsSpan(i, part.Length).SequenceEqual(part)) return true;
            return false;
        }
    }
}
