/*
 * Runs the whole app against a JobGateway through jobs 9 to 16: listing missed calls and news,
 * opening and deleting them, opening the door, watching the live view, answering or declining a
 * ringing call, and the call and floor-bell alerts in the background. Most tests go through
 * ShowHome, which starts the app, puts an activity on top, adds an account, sets the app active
 * and navigates to the root tabs. Results are polled with Jobs.WaitFor from the view models, the
 * gateway's log and state, the system's active notifications and the WAV files found in the data
 * folder's sound folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using IPClient.Interfaces;
using IPClient.Model;
using MvvmCross.Forms.Presenters;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using quadaRa.Core.ViewModels.Items;
using Xunit;

namespace quadaRa.Tests.Jobs
{
    /// <summary>Jobs 9-16: the call and news list, door calls, the live view and the call alerts.</summary>
    [Collection("Core")]
    public class CallJobsTests
    {
        /// <summary>The app with a logged-in account on the gateway, in front, showing its main tabs; the Home tab.</summary>
        private static async Task<HomeViewModel> ShowHome(JobGateway gateway)
        {
            JobApp.Start();
            ShowWindow();
            await JobApp.AddAccount(gateway);
            // The app is marked Active before navigating, so events arrive as for an app in front;
            // Job15 and Job16 skip ShowHome and set Background instead.
            JobApp.SetState(ApplicationState.Active);
            await JobApp.Resolve<IMvxNavigationService>().Navigate<RootTabViewModel>();
            var root = JobApp.WaitForTop<RootTabViewModel>();
            // The Home tab is filled in after navigation, so it is polled for rather than read at
            // once.
            Assert.True(Jobs.WaitFor(() => root.Home != null), "no Home tab");
            return root.Home;
        }

        /// <summary>An activity of the app on top (the window FormsActivity shows), which vibration and the wake lock use.</summary>
        private static void ShowWindow()
        {
            // A bare Activity is started only when none is on top; NewTask is needed because the
            // start comes from the application context rather than from an activity.
            if (AndroidHost.TopActivity == null)
                Application.Context.StartActivity(new Intent(Application.Context, typeof(Activity)).AddFlags(ActivityFlags.NewTask));
            Assert.True(Jobs.WaitFor(() => AndroidHost.TopActivity != null), "no activity");
        }

        private static string Text(string key) => JobApp.Resolve<IMvxTextProvider>().GetText(null, null, key);

        /// <summary>
        /// Keeps only the active notifications on the given channel, so each alert test sees its
        /// own alerts and no others.
        /// </summary>
        private static Android.Service.Notification.StatusBarNotification[] Notifications(string channel) =>
            ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService))
            .GetActiveNotifications().Where(n => n.Notification.ChannelId == channel).ToArray();

        /// <summary>
        /// A missing sound folder means nothing has played yet and gives an empty list, where
        /// GetFiles would throw.
        /// </summary>
        private static string[] Sounds(string prefix) =>
            Directory.Exists(Path.Combine(AndroidHost.DataFolder, "sound"))
                ? Directory.GetFiles(Path.Combine(AndroidHost.DataFolder, "sound"), prefix + "-*.wav")
                : Array.Empty<string>();

        [Fact]
        public async Task Job09_TheHomeListShowsTheGatewaysMissedCallsOnceSipIsRegistered()
        {
            using var gateway = new JobGateway();
            // The call exists before the app starts, so it can only reach the list through the
            // app's first load from the gateway.
            var entry = gateway.Device.State.AddCall("camera2");
            var home = await ShowHome(gateway);

            Assert.True(Jobs.WaitFor(() => home.Events.OfType<EscapedCallItem>().Any(c => c.ID == entry.Id && c.IsUnseen)), "the call is not listed");
            // One unseen call gives a badge of "1".
            Assert.Equal("1", home.BadgeText.Value);
            Assert.True(Jobs.WaitFor(() => home.IsConnected.Value && !home.IsLoading.Value, 5), $"connected {home.IsConnected.Value}, loading {home.IsLoading.Value}");
        }

        [Fact]
        public async Task Job10_AMissedCallOpensMarkedViewedPlaysItsMailboxAndIsDeleted()
        {
            using var gateway = new JobGateway();
            var entry = gateway.Device.State.AddCall("camera1");
            // A mailbox recording is added for the call so the detail page has something to play.
            gateway.Device.State.AddMailbox(entry);
            var home = await ShowHome(gateway);
            EscapedCallItem item = null;
            Assert.True(Jobs.WaitFor(() => (item = home.Events.OfType<EscapedCallItem>().FirstOrDefault()) != null), "no call listed");

            home.ShowEventCommand.Execute(item);
            var detail = JobApp.WaitForTop<CallDetailViewModel>();

            Assert.True(Jobs.WaitFor(() => entry.Status == CallLogResponseInner.StatusEnum.VIEWED), "not marked viewed at the gateway");
            Assert.True(Jobs.WaitFor(() => detail.FailedToLoadPreview.Value == false), "no preview");
            detail.PlayMailboxCommand.Execute();
            Assert.True(Jobs.WaitFor(() => detail.MailboxPlaybackState.Value == MailboxStatus.Playing), $"mailbox {detail.MailboxPlaybackState.Value}");
            bool Idle() => detail.MailboxPlaybackState.Value == MailboxStatus.Idle;
            // Idle must still hold after a half-second pause, so a short Idle while playback
            // starts or stops does not pass as the end of playback.
            Assert.True(Jobs.WaitFor(() => { if (!Idle()) return false; Thread.Sleep(500); return Idle(); }), "the play button does not come back after playback");

            // The page is taken before the delete, because once it is popped it is no longer
            // CurrentPage, and its IsDisposed is checked after the pop.
            var page = (IDisposer)((Xamarin.Forms.NavigationPage)JobApp.Resolve<IMvxFormsViewPresenter>().FormsApplication.MainPage).CurrentPage;
            detail.ActionCommand.Execute();
            Assert.True(Jobs.WaitFor(() => !gateway.Device.State.CallLog.Any()), "not deleted at the gateway");
            Assert.True(Jobs.WaitFor(() => JobApp.Top is RootTabViewModel), "the detail page stays open");
            Assert.True(Jobs.WaitFor(() => page.IsDisposed), "the closed page is left to its finalizer");
            Assert.True(Jobs.WaitFor(() => !home.Events.OfType<EscapedCallItem>().Any()), "the deleted call is still listed");
        }

        [Fact]
        public async Task Job11_HomeListsTheNewsFeedBesideTheGatewaysMessage_WhichOpensMarkedSeenAndIsDeleted()
        {
            using var gateway = new JobGateway();
            using var newsHost = new DemoHosts(gateway);
            var feed = gateway.Device.State.AddNews("From the vendor", "A feed item");
            var home = await ShowHome(gateway);
            NewsItem message = null;
            // Both the feed item added here and an item titled "Welcome" must be listed; the
            // failure message lists the titles that were seen.
            Assert.True(Jobs.WaitFor(() => home.Events.OfType<NewsItem>().Any(n => n.ID == feed.ID) &&
                                           (message = home.Events.OfType<NewsItem>().FirstOrDefault(n => n.Title == "Welcome")) != null),
                "Home lists " + string.Join(", ", home.Events.OfType<NewsItem>().Select(n => n.Title)));
            var settings = JobApp.Resolve<ISettingsService>();

            home.ShowEventCommand.Execute(message);
            var detail = JobApp.WaitForTop<NewsDetailViewModel>();

            Assert.Equal(NewsStatus.Seen, detail.State.Value);
            // Opening marks the item Seen in the view model and in settings under "news_state_"
            // plus its ID, stored as the enum's number in text.
            Assert.Equal(((int)NewsStatus.Seen).ToString(), await settings.Get("news_state_" + message.ID, s => s));
            detail.ActionCommand.Execute();
            Assert.True(Jobs.WaitFor(() => JobApp.Top is RootTabViewModel), "the news page stays open");
            // Deleting writes the Deleted state under the same key, so the key stays in settings.
            Assert.Equal(((int)NewsStatus.Deleted).ToString(), await settings.Get("news_state_" + message.ID, s => s));
        }

        [Fact]
        public async Task Job12_TheDoorOpensFromHome()
        {
            using var gateway = new JobGateway();
            var home = await ShowHome(gateway);
            Assert.True(Jobs.WaitFor(() => home.CanOpenDoor.Value), "no door button");

            home.OpenDoorCommand.Execute(true);

            Assert.True(gateway.Logged("DOOR OPENER triggered by user"), "the gateway got no door trigger");
            Assert.True(Jobs.WaitFor(() => home.ToastText.Value == Text("DoorOpened")), "toast " + home.ToastText.Value);
        }

        [Fact]
        public async Task Job12_AfterAFailedDoorOpenTheNextPressOpensTheDoor()
        {
            using var gateway = new JobGateway();
            var home = await ShowHome(gateway);
            Assert.True(Jobs.WaitFor(() => home.CanOpenDoor.Value), "no door button");

            // Offline set to the trigger path makes the gateway fail that request, so the first
            // press ends in the connection-error toast; clearing it lets the path answer again.
            gateway.Device.Settings.Offline = "/ipclient/trigger";
            home.OpenDoorCommand.Execute(true);
            Assert.True(JobApp.Screen.WaitShown("toast: " + Text("ToastTextConnectionError")), "no error toast");
            gateway.Device.Settings.Offline = "";
            home.OpenDoorCommand.Execute(true);

            // The second press must reach the gateway, which shows the failed first press left the
            // command usable.
            Assert.True(gateway.Logged("DOOR OPENER triggered by user"), "the second press is ignored");
        }

        [Fact]
        public async Task Job13_WatchDoorShowsTheCamerasVideoAndEndsTheLiveViewOnBack()
        {
            using var gateway = new JobGateway();
            var home = await ShowHome(gateway);

            // The command runs on the main thread through JobApp.OnMain, as GoBack does later.
            JobApp.OnMain(() => home.WatchDoorCommand.Execute());
            var watch = JobApp.WaitForTop<WatchDoorViewModel>();

            Assert.True(gateway.Logged("live view of camera1 for user"), "no live view at the gateway");
            Assert.True(Jobs.WaitFor(() => watch.SignalState.Value == CallSignalState.Ok), "signal " + watch.SignalState.Value);
            // The label joins the door station's name and a time, so only its prefix is compared.
            Assert.True(Jobs.WaitFor(() => watch.DoorstationAndTime.Value.StartsWith("Front door - ")), watch.DoorstationAndTime.Value);
            JobApp.OnMain(() => watch.GoBackCommand.Execute());
            Assert.True(gateway.Logged("live view ended"), "the live view goes on");
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // the microphone already records when the call is answered
        public async Task Job14_AnIncomingDoorCallOpensTheCallPageIsAnsweredWithAudioBothWaysAndHungUp(bool recordingBefore)
        {
            using var gateway = new JobGateway();
            await ShowHome(gateway);
            // Initialize is called here as FormsActivity.OnCreate calls it; the using disposes its
            // result when the test ends.
            using var calls = JobApp.Resolve<ICallManager>().Initialize(); // FormsActivity.OnCreate
            var microphone = JobApp.Resolve<IAudioRecordingService>();
            // In the true case a subscription to the mulaw packets starts the microphone before
            // the call rings; using accepts the null of the false case.
            using var earlier = recordingBefore ? microphone.OnNewMulawPacket().Subscribe() : null;
            Assert.True(Jobs.WaitFor(() => microphone.IsRunning == recordingBefore), "recording " + microphone.IsRunning);

            gateway.Device.Sip.Ring();
            var call = JobApp.WaitForTop<CallViewModel>();
            // An Ok signal before the call is accepted shows the ringing call already carries
            // early media.
            Assert.True(Jobs.WaitFor(() => call.SignalState.Value == CallSignalState.Ok), "no early media: " + call.SignalState.Value);
            call.AcceptCommand.Execute();

            Assert.True(gateway.Logged("accepted by user"), "not accepted at the gateway");
            var id = gateway.Device.State.CallLog[0].Id;
            var recording = Path.Combine(gateway.Device.Settings.DataDir, $"call-{id}-app.wav");
            // The gateway keeps what the app sends in call-<id>-app.wav in its data folder; the
            // file must grow past 8000 bytes to count as audio arriving.
            Assert.True(Jobs.WaitFor(() => File.Exists(recording) && new FileInfo(recording).Length > 8000), "the door hears nothing");
            // Likewise an audiotrack file past 8000 bytes shows that the app plays the door's
            // audio.
            Assert.True(Jobs.WaitFor(() => Sounds("audiotrack").Any(f => new FileInfo(f).Length > 8000)), "the app plays nothing");

            JobApp.OnMain(() => call.CancelCallCommand.Execute(true));
            Assert.True(gateway.Logged("the app hung up"), "the call goes on at the door");
            Assert.True(Jobs.WaitFor(() => JobApp.Top is RootTabViewModel), "the call page stays open");
        }

        [Fact]
        public async Task Job14_ADeclinedCallStopsRingingAtOnce_AndACallTheDoorEndsWhileRingingClosesItsPage()
        {
            using var gateway = new JobGateway();
            await ShowHome(gateway);
            using var calls = JobApp.Resolve<ICallManager>().Initialize(); // FormsActivity.OnCreate

            gateway.Device.Sip.Ring();
            var call = JobApp.WaitForTop<CallViewModel>();
            Assert.True(Jobs.WaitFor(() => Sounds("mediaplayer").Any()), "no ringtone");
            JobApp.OnMain(() => call.DeclineCallCommand.Execute(true));
            // 603 is the SIP Decline response.
            Assert.True(gateway.Logged("answered 603"), "not declined at the gateway");
            long Ringtone() => new FileInfo(Sounds("mediaplayer").Single()).Length;
            // Single() expects one ringtone file; its length must stay the same across one second,
            // since a file that still grows means the ringtone still plays.
            Assert.True(Jobs.WaitFor(() => { var before = Ringtone(); Thread.Sleep(1000); return Ringtone() == before; }, 5), "the ringtone rings on");

            Assert.True(Jobs.WaitFor(() => JobApp.Top is RootTabViewModel), "the declined call's page stays open");
            // A second ring covers the other way a call ends: the door hangs up while it rings,
            // and the call page must close without any press.
            gateway.Device.Sip.Ring();
            JobApp.WaitForTop<CallViewModel>();
            gateway.Device.Sip.Hangup();
            Assert.True(Jobs.WaitFor(() => JobApp.Top is RootTabViewModel), "the call page stays open after the door hung up");
        }

        [Fact]
        public async Task Job15_ADoorCallInTheBackgroundRingsAndShowsTheCallNotification()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            // Pushes start before the account is added, so the account's push token reaches the
            // gateway.
            using var pushes = JobApp.StartPushes();
            await JobApp.AddAccount(gateway);
            Assert.True(gateway.Logged("push token of user:"), "no push token at the gateway");
            // With the app in the background, the ring must come through a push and a notification
            // rather than the call page.
            JobApp.SetState(ApplicationState.Background);

            gateway.Device.Sip.Ring();

            Assert.True(gateway.Logged("reached user"), "the push was not confirmed");
            Assert.True(Jobs.WaitFor(() => Notifications("DraleVik").Any()), "no call notification");
            var picture = Notifications("DraleVik")[0].Notification.LargeIcon;
            // A 320 by 240 large icon shows the notification carries the door's snapshot.
            Assert.Equal((320, 240), (picture.Width, picture.Height)); // the door's snapshot, not the app icon
            Assert.True(Jobs.WaitFor(() => Sounds("mediaplayer").Any()), "no ringtone");
            gateway.Device.Sip.Hangup();
        }

        [Fact]
        public async Task Job16_TheFloorBellRingsWithANotificationBehindAndAToastInFront()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            using var pushes = JobApp.StartPushes();
            await JobApp.AddAccount(gateway);
            Assert.True(gateway.Logged("push token of user:"), "no push token at the gateway");

            JobApp.SetState(ApplicationState.Background);
            // info-text holds the text the alert shows, as the later toast with "Upstairs again"
            // proves.
            gateway.Device.Push.Send("FLOOR_BELL", new System.Collections.Generic.Dictionary<string, string> { ["info-text"] = "Upstairs" });
            Assert.True(Jobs.WaitFor(() => Notifications("DaltaLio").Any()), "no floor-bell notification");
            Assert.True(Jobs.WaitFor(() => Sounds("mediaplayer").Any()), "no floor-bell sound");

            JobApp.SetState(ApplicationState.Active);
            // Coming back to the front must clear the floor-bell notification left from the
            // background.
            Assert.True(Jobs.WaitFor(() => !Notifications("DaltaLio").Any()), "the notification stays after coming back");
            gateway.Device.Push.Send("FLOOR_BELL", new System.Collections.Generic.Dictionary<string, string> { ["info-text"] = "Upstairs again" });
            // In front, the same push shows its info-text as a toast instead of a notification.
            Assert.True(JobApp.Screen.WaitShown("toast: Upstairs again"), "no toast");
        }
    }
}
