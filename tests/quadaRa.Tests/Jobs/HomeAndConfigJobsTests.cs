using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using MvvmCross.Navigation;
using Xunit;
using quadaRa.Core.Common;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.ViewModels;
using quadaRa.Core.ViewModels.Config;
using quadaRa.Core.ViewModels.Items.SmartHome;
using quadaRa.Droid;
using quadaRa.Droid.Background;
using quadaRa.Droid.Services.ActivityHelper;

namespace quadaRa.Tests.Jobs
{
    /// <summary>Jobs 17-27: pushes and badges, background, parcels, smart home and the settings.</summary>
    [Collection("Core")]
    public class HomeAndConfigJobsTests
    {
        /// <summary>
        /// The Android notification service, read afresh on each use; Shows and the Job17 test look
        /// through its active notifications by channel id.
        /// </summary>
        private static NotificationManager Notifications =>
            (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        /// <summary>Lets the phone's main looper run what was posted to it so far.</summary>
        private static void RunMainLooper() => JobApp.OnMain(() => { });

        /// <summary>
        /// A single check with no waiting, so callers either assert right after a synchronous step
        /// or wrap it in Jobs.WaitFor.
        /// </summary>
        private static bool Shows(string channel) =>
            Notifications.GetActiveNotifications().Any(n => n.Notification.ChannelId == channel);

        /// <summary>Logs in on the gateway with the app in the front (FormsActivity.OnResume).</summary>
        private static async Task LogIn(JobGateway gateway)
        {
            // The app state is set only after AddAccount has completed, so the account already
            // exists when the app counts as being in the front.
            await JobApp.AddAccount(gateway);
            JobApp.Resolve<IActivityHelperService>().AppState = ApplicationState.Active;
        }

        /// <summary>The app logged in, showing the gateway's one deliverer from My delivery services.</summary>
        private static async Task<DelivererDetailViewModel> ShowDeliverer(JobGateway gateway)
        {
            // Starts the app itself, so callers must add their deliverers to the gateway's state
            // before calling it, as the Job22 tests do.
            JobApp.Start();
            await LogIn(gateway);
            await JobApp.Resolve<IMvxNavigationService>().Navigate<MyDeliverersViewModel>();
            var mine = JobApp.WaitForTop<MyDeliverersViewModel>();
            // Exactly one deliverer is required; with none or several the wait runs out and the
            // test fails here.
            Assert.True(Jobs.WaitFor(() => mine.ListItems.Value.Count == 1), "no deliverer");
            await mine.ToDetailPage.ExecuteAsync(mine.ListItems.Value[0]);
            var detail = JobApp.WaitForTop<DelivererDetailViewModel>();
            return detail;
        }

        /// <summary>The main tabs, and the tab the gateway's features give them.</summary>
        private static async Task<T> Tab<T>(Func<RootTabViewModel, T> tab) where T : class
        {
            // Navigating to the root tabs when they are already shown still ends with them on top,
            // which WaitForTop then returns.
            await JobApp.Resolve<IMvxNavigationService>().Navigate<RootTabViewModel>();
            var root = JobApp.WaitForTop<RootTabViewModel>();
            // The tab selector is polled because the tab exists only once the gateway's features
            // are known; it is read again after the wait, when it is no longer null.
            Assert.True(Jobs.WaitFor(() => tab(root) != null), "no such tab");
            return tab(root);
        }

        /// <summary>The settings menu, as the main tabs' config icon opens it.</summary>
        private static async Task<ConfigViewModel> Config()
        {
            await JobApp.Resolve<IMvxNavigationService>().Navigate<RootTabViewModel>();
            // Opened through the root tabs' command rather than by navigating to ConfigViewModel
            // directly, so the menu sits above the tabs on the back stack.
            JobApp.WaitForTop<RootTabViewModel>().ShowConfigCommand.Execute();
            return JobApp.WaitForTop<ConfigViewModel>();
        }

        /// <summary>
        /// Items are matched by translated text, so key must be a translation key; Single throws
        /// when no item or more than one carries that text.
        /// </summary>
        private static void Tap(ConfigViewModel config, string key) =>
            config.ConfigViewItemSelectedCommand.Execute(config.ConfigViewItems.Single(i => i.Text == config.Translate(key)));

        /// <summary>A renderer of a layout, as the phone's screen makes one: it attaches the layout's effects.</summary>
        private sealed class LayoutRenderer : Xamarin.Forms.Platform.Android.VisualElementRenderer<Xamarin.Forms.VisualElement>
        {
            /// <summary>
            /// Built on the application context with no element; Job21 gives it the row's view with
            /// SetElement before pressing it.
            /// </summary>
            public LayoutRenderer() : base(Application.Context) { }
        }

        [Fact]
        public async Task Job18_TheAppRegistersItsPushTokenAndFloorBellSoundWithTheGateway()
        {
            JobApp.Start();
            // Pushes are started before the account is added, and the gateway log line asserted
            // below is the posting of that push token.
            using var pushes = JobApp.StartPushes();
            using var gateway = new JobGateway();

            await JobApp.AddAccount(gateway);

            Assert.True(gateway.Logged("push token of user:"), "no notification info posted");
            var info = gateway.Device.State.NotificationInfos["user"];
            // The device key ends with the local push port, and the floor bell sound sent equals
            // the one in the app's current audio settings.
            Assert.EndsWith(":" + AndroidHost.PushPort, info.DeviceKey);
            Assert.Equal(JobApp.Resolve<ISettingsService>().CurrentSettings.CurrentAudioSettings.FloorBellSound, info.FloorBellSound);
        }

        [Fact]
        public async Task Job18_AGatewayOlderThan190GetsTheOldModelWithoutTheFloorBell()
        {
            JobApp.Start();
            using var pushes = JobApp.StartPushes();
            // A software version of 1.8.0 makes the gateway older than 1.9.0, the case named by
            // the test.
            using var gateway = new JobGateway(null, "--software-version", "1.8.0");

            await JobApp.AddAccount(gateway);

            Assert.True(gateway.Logged("push token of user:"), "no notification info posted");
            var info = gateway.Device.State.NotificationInfos["user"];
            // The old model carries only the provider and device key: provider "FCM", and both the
            // VoIP key and the floor bell sound null.
            Assert.Equal(("FCM", null, null), (info.NotificationProvider, info.DeviceKeyVoip, info.FloorBellSound));
            Assert.EndsWith(":" + AndroidHost.PushPort, info.DeviceKey);
        }

        [Fact]
        public async Task Job17_ADeliveredParcelShowsANotificationAndCountsOnTheBadge()
        {
            JobApp.Start();
            using var pushes = JobApp.StartPushes();
            using var gateway = new JobGateway();
            await JobApp.AddAccount(gateway);
            Assert.True(gateway.Logged("push token of user:"));

            // A shipment delivered with both arguments null; the resulting push should post a
            // notification on channel "ElviTra" and raise the delivered badge from 0 to 1.
            gateway.Device.Rest.Deliver(null, null);

            Assert.True(Jobs.WaitFor(() => Notifications.GetActiveNotifications().Any(n => n.Notification.ChannelId == "ElviTra")), "no shipment notification");
            var badges = JobApp.Resolve<IBadgeService>();
            Assert.True(Jobs.WaitFor(() => badges.DeliveredShipmentsBadgeCount.Value == 1), "badge " + badges.DeliveredShipmentsBadgeCount.Value);
        }

        [Fact]
        public void Job17_AStatusPushSetsOnlyTheCountsItCarries()
        {
            JobApp.Start();
            var badges = JobApp.Resolve<IBadgeService>();
            // A delivered count of 2 set beforehand, so that a push carrying no delivered count
            // can be shown to leave it alone.
            badges.DeliveredShipmentsBadgeCount.Value = 2;

            // The message goes straight into Firebase Messaging with no gateway; its "meltenex"
            // data holds cause STATUS_UPDATE and only unviewedCallLogEntries of "3".
            Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage.Builder("token")
                .AddData("meltenex", "{\"cause\": \"STATUS_UPDATE\", \"unviewedCallLogEntries\": \"3\"}").Build());

            Assert.True(Jobs.WaitFor(() => badges.UnseenCallsBadgeCount.Value == 3), "the missed calls are not counted");
            // The delivered count, absent from the payload, stays at the 2 set above.
            Assert.Equal(2, badges.DeliveredShipmentsBadgeCount.Value);
        }

        [Fact]
        public void Job20_LeavingTheAppKeepsItRunningInTheForegroundAndComingBackEndsThat()
        {
            JobApp.Start();
            var background = JobApp.Resolve<IBackgroundService>();
            background.Init(); // CoreAppStart
            // Lets whatever Init posted to the main looper run before the app is sent to the
            // background.
            RunMainLooper();

            background.ActivateBackgroundExecution(); // FormsActivity.OnStop
            // Read at once with no wait, so activation and its foreground notification must be in
            // place when ActivateBackgroundExecution returns.
            Assert.True(BackgroundService.Instance.Activated);
            Assert.True(Shows("MELTENEX background"), "no foreground notification");

            background.DeactivateBackgroundExecution(); // FormsActivity.OnRestart
            Assert.False(BackgroundService.Instance.Activated);
            Assert.False(Shows("MELTENEX background"));
        }

        [Fact]
        public void Job20_ThePhoneStartingUpStartsTheBackgroundServiceOnceOnboardingIsDone()
        {
            JobApp.Start();
            var settings = JobApp.Resolve<ISettingsService>();
            // A phone start-up with the licence not yet accepted and onboarding not viewed; once
            // the looper has run, no background notification may show.
            AndroidHost.Boot(typeof(Setup).Assembly);
            RunMainLooper();
            Assert.False(Shows("MELTENEX background"), "started before the licence was accepted");

            settings.CurrentSettings.CurrentGeneralSettings.HasAcceptedEula = true;
            settings.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = true;
            // Both flags are saved before the second boot, which should then start the service in
            // the foreground.
            settings.Save();
            AndroidHost.Boot(typeof(Setup).Assembly);

            // Instance can be null until the service has been created, hence the null-conditional
            // read inside the poll.
            Assert.True(Jobs.WaitFor(() => BackgroundService.Instance?.Activated == true && Shows("MELTENEX background")), "not started in the foreground");
            BackgroundService.Instance.DeactivateExecution();
            // Deactivating and stopping the foreground with true removes the notification, so it
            // does not stay active once this test ends.
            BackgroundService.Instance.StopForeground(true);
        }

        [Fact]
        public async Task Job21_TheDeliveriesTabListsTheParcelInTheBoxAndCopiesItsRemovalPin()
        {
            using var gateway = new JobGateway();
            // Deliverer with provider id 1 named "Parcel Post"; the shipment is delivered to it
            // before the app starts, so the first load already lists it and the badge text reads
            // "1".
            var deliverer = gateway.Device.State.AddDeliverer(1, "Parcel Post");
            var shipment = gateway.Device.Rest.Deliver(deliverer.Id, null);
            JobApp.Start();
            await LogIn(gateway);

            var deliveries = await Tab(root => root.Delivery);
            Assert.True(Jobs.WaitFor(() => deliveries.WaitingDeliveries.Value.Count == 1), "no parcel listed");
            var item = deliveries.WaitingDeliveries.Value[0];
            Assert.Equal(("Parcel Post", "1"), (item.Deliverer?.Name, deliveries.BadgeText.Value));

            // A long press on the parcel's row in the list on screen, found and pressed in one go on the main thread,
            // where a refresh of the tab (its poll, the delivery push) replaces the rows.
            Assert.True(Jobs.WaitFor(() => JobApp.OnMain(() =>
            {
                // Rows are found through the list's templated cells, matched by the shipment id in
                // each cell's binding context.
                var row = JobApp.Shown().OfType<Xamarin.Forms.ListView>()
                    .SelectMany(list => ((Xamarin.Forms.ITemplatedItemsView<Xamarin.Forms.Cell>)list).TemplatedItems)
                    .OfType<Xamarin.Forms.ViewCell>().FirstOrDefault(cell => (cell.BindingContext as quadaRa.Core.ViewModels.Items.DeliveryItemViewModel)?.Item.Shipment.Id == shipment.Id);
                // Returning false lets WaitFor try again after a refresh has rebuilt the rows.
                if (row == null) return false;
                var renderer = new LayoutRenderer();
                // Attaching the cell's view to a renderer attaches the layout's effects, so the
                // long press reaches the row's handler.
                renderer.SetElement(row.View);
                renderer.PerformLongClick();
                return true;
            })), "the parcel is not in the list");
            // The clipboard must end up holding exactly the shipment's removal PIN; Result blocks
            // on the clipboard read inside each poll.
            Assert.True(Jobs.WaitFor(() => Xamarin.Essentials.Clipboard.GetTextAsync().Result == shipment.RemovalPin), "the PIN is not copied");
        }

        [Fact]
        public async Task Job21_AParcelTakenOutOnAnEarlierDayIsAmongTheRemovedDeliveries()
        {
            using var gateway = new JobGateway();
            var shipment = gateway.Device.Rest.Deliver(null, null);
            // Status Open with delivery and removal times both one day back; the test expects such
            // a parcel among the removed deliveries.
            shipment.Status = global::IPClient.Model.Shipment.StatusEnum.Open;
            shipment.DeliveryTime = shipment.RemovalTime = DateTime.Now.AddDays(-1);
            JobApp.Start();
            await LogIn(gateway);

            (await Tab(root => root.Delivery)).ToRemovedDeliveriesCommand.Execute();
            var removed = JobApp.WaitForTop<RemovedDeliveriesViewModel>();
            Assert.True(Jobs.WaitFor(() => removed.AllDeliveries.Value.Count == 1), "no parcels");
            // the removed ones are set just after all of them, from the same answer
            Assert.True(Jobs.WaitFor(() => removed.RemovedDeliveries.Value.Count > 0), "no removed parcels");
            // Assert.Single also fails if any other parcel is counted as removed.
            Assert.Equal(shipment.Id, Assert.Single(removed.RemovedDeliveries.Value).Shipment.Id);
        }

        [Fact]
        public async Task Job22_AddingTheFirstDeliverersOnTheGatewayShowsThemWithTheirPins()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            await LogIn(gateway);
            await JobApp.Resolve<IMvxNavigationService>().Navigate<MyDeliverersViewModel>();
            var mine = JobApp.WaitForTop<MyDeliverersViewModel>();

            mine.AddDelivererCommand.Execute();
            var onboarding = JobApp.WaitForTop<AddDelivererOnBoardingViewModel>();
            // The gateway offers three shipping providers; the first two are selected, and the
            // sorted names asserted below show these are "Express Courier" and "Parcel Post".
            Assert.True(Jobs.WaitFor(() => onboarding.ListItems.Count == 3), "no shipping providers");
            onboarding.ToggleSelectedShippingProviderOnTap(onboarding.ListItems.Take(2).ToList());
            onboarding.AddDeliverersCommand.Execute();

            // Same instance: adding returns to the existing list page rather than opening a new
            // one.
            Assert.Same(mine, JobApp.WaitForTop<MyDeliverersViewModel>());
            Assert.True(Jobs.WaitFor(() => mine.ListItems.Value.Count == 2), "the new deliverers are not listed");
            await mine.ToDetailPage.ExecuteAsync(mine.ListItems.Value[0]);
            var detail = JobApp.WaitForTop<DelivererDetailViewModel>();
            // The detail's Id picks the gateway's deliverer, whose name and PIN must match what
            // the page shows.
            var added = gateway.Device.State.Deliverers.Single(d => d.Id == detail.Id);
            Assert.Equal((added.Name, added.DeliveryPin), (detail.Name.Value, detail.DelivererPin.Value));
            Assert.Equal(new[] { "Express Courier", "Parcel Post" }, gateway.Device.State.Deliverers.Select(d => d.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task Job22_ANewPinReplacesTheOldOneOnTheGatewayAndInWhatIsShared()
        {
            using var gateway = new JobGateway();
            var deliverer = gateway.Device.State.AddDeliverer(2, "Express Courier");
            var oldPin = deliverer.DeliveryPin;
            var detail = await ShowDeliverer(gateway);

            await detail.RegenerateDeliveryPinCommand.ExecuteAsync();
            // Polled until the PIN differs from the one the deliverer was created with, then
            // compared with the PIN now stored on the gateway.
            Assert.True(Jobs.WaitFor(() => detail.DelivererPin.Value != oldPin), "no new PIN");
            Assert.Equal(deliverer.DeliveryPin, detail.DelivererPin.Value);
            // A new PIN counts as not yet given to the deliverer.
            Assert.False(detail.DelivererPinTransmitted.Value);
            detail.GoToDelivererPortalCommand.Execute(); // no portal for this provider: the PIN is shared
            Assert.True(JobApp.Screen.WaitShown("share: "), "nothing shared");
            // The last share line must contain the new PIN, not the old one.
            Assert.Contains(deliverer.DeliveryPin, JobApp.Screen.Shown.Single(s => s.StartsWith("share: ")));

            detail.DelivererPinExplanationCommand.Execute(); // the explanation shares it too
            JobApp.WaitForTop<DelivererDetailPinExplanationViewModel>().GoToDelivererPortalCommand.Execute();
            // Waits for a second share line, the one from the explanation page.
            Assert.True(Jobs.WaitFor(() => JobApp.Screen.Shown.Count(s => s.StartsWith("share: ")) == 2), "nothing shared on the explanation");
            Assert.Contains(deliverer.DeliveryPin, JobApp.Screen.Shown.Last(s => s.StartsWith("share: ")));
        }

        [Fact]
        public async Task Job22_ARenamedDelivererOfAKnownCarrierOpensTheCarriersPortal()
        {
            using var gateway = new JobGateway();
            // Provider id 4 is added to the gateway's list, and the deliverer gets a name unlike
            // the provider's, so the portal must be chosen from the provider.
            gateway.Device.State.ShippingProviders.Add(new global::IPClient.Model.ShippingProvider { Id = 4, Name = "DHL" });
            gateway.Device.State.AddDeliverer(4, "Courier at home");
            var detail = await ShowDeliverer(gateway);

            detail.GoToDelivererPortalCommand.Execute();
            // On failure the message lists everything shown, so a wrong address can be read from
            // it.
            Assert.True(JobApp.Screen.WaitShown("open: https://www.vendor.example/parcel-portal/dhl"), string.Join("\n", JobApp.Screen.Shown));
            detail.DelivererPinExplanationCommand.Execute();
            JobApp.WaitForTop<DelivererDetailPinExplanationViewModel>().GoToDelivererPortalCommand.Execute();
            Assert.True(Jobs.WaitFor(() => JobApp.Screen.Shown.Count(s => s.StartsWith("open: ")) == 2), "no portal on the explanation");
        }

        [Fact]
        public async Task Job22_ARenameAndThePinGivenAreSentToTheGatewayOnBack()
        {
            using var gateway = new JobGateway();
            var deliverer = gateway.Device.State.AddDeliverer(2, "Express Courier");
            var detail = await ShowDeliverer(gateway);

            JobApp.OnMain(() =>
            {
                // The name is typed into the one entry shown, and both edits happen on the main
                // thread before going back, where they are sent.
                JobApp.Shown().OfType<quadaRa.Core.Views.ExtendedEntry>().Single().Text = "Courier at home"; // typed into the name field
                detail.DelivererPinTransmitted.Value = true;
                detail.GoBackCommand.Execute();
            });

            // The gateway logs the edit with the deliverer's id and its new name.
            Assert.True(gateway.Logged($"deliverer {deliverer.Id} edited: Courier at home"), "the edit did not reach the gateway");
            Assert.True(deliverer.DeliveryPinTransmitted);
            JobApp.WaitForTop<MyDeliverersViewModel>();
        }

        [Fact]
        public async Task Job23_TheSmartHomeTabShowsTheGatewaysComponentsAndSwitchesThemOverMqtt()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            // Developer mode is set before logging in, so the gateways report a smart home when
            // the account is added.
            JobApp.Resolve<IDeveloperModeService>().IsDevModeActive.Value = true; // the gateways report no smart home otherwise
            await LogIn(gateway);

            var smartHome = await Tab(root => root.SmartHome);
            Assert.True(Jobs.WaitFor(() => smartHome.Items.Value.Count > 0), "no compartments");
            // Groups come in this order, with the kitchen and living room after House and Garage
            // last.
            Assert.Equal(new[] { "House", "House - Kitchen", "House - Living room", "Garage" }, smartHome.Items.Value.Select(g => g.Name));
            var light = smartHome.Items.Value.SelectMany(g => g).OfType<SwitchItem>().Single(i => i.Component.TopicPath == "house/kitchen/light");
            var humidity = smartHome.Items.Value[0].OfType<StatusItem>().Single();
            // The humidity text arrives from the MQTT broker after the item exists, hence the
            // wait.
            Assert.True(Jobs.WaitFor(() => (string)humidity.Value == "45 %"), "no value from the broker: " + humidity.Value);

            // A change published on the gateway's broker must turn the light switch on in the app.
            await gateway.Device.Mqtt.Set("house/kitchen/light", "ON");
            Assert.True(Jobs.WaitFor(() => light.Value), "the gateway's change is not shown");
            // The reverse direction: switching off in the app must publish OFF.
            JobApp.OnMain(() => light.Value = false);
            Assert.True(gateway.Logged("house/kitchen/light = OFF"), "the switch did not reach the gateway");
            var items = smartHome.Items.Value.SelectMany(g => g).ToList();
            // A slider value of 0.7 is sent as 70, and the three-state switch's up command as UP.
            JobApp.OnMain(() => items.OfType<SliderItem>().Single().Value = 0.7);
            items.OfType<ThreeStateSwitchItem>().Single().UpCommand.Execute(null);
            Assert.True(gateway.Logged("house/living/lamps = 70"), "the slider did not reach the gateway");
            Assert.True(gateway.Logged("house/living/curtain = UP"), "the shutter did not reach the gateway");
        }

        [Fact]
        public async Task Job24_TheCallListSizeSetInGeneralLimitsTheMissedCallsAndIsKept()
        {
            using var gateway = new JobGateway();
            // Three calls on the gateway, of which only two may be listed after the limit is set
            // to 2.
            for (var i = 0; i < 3; i++) gateway.Device.State.AddCall(null);
            JobApp.Start();
            await LogIn(gateway);
            var config = await Config();

            Tap(config, "General");
            var general = JobApp.WaitForTop<GeneralViewModel>();
            // Set on the main thread and left through GoBack, the value is then checked both on
            // the home tab and after a restart.
            JobApp.OnMain(() => general.DoorCallFetchCount.Value = 2);
            await general.GoBackCommand.ExecuteAsync();
            JobApp.WaitForTop<ConfigViewModel>();

            var home = await Tab(root => root.Home);
            Assert.True(Jobs.WaitFor(() => home.Calls.Count == 2), $"{home.Calls.Count} calls listed");
            // A restart re-reads saved settings, proving the count of 2 was kept.
            JobApp.Start(restart: true);
            Assert.Equal(2, JobApp.Resolve<ISettingsService>().CurrentSettings.CurrentGeneralSettings.DoorCallFetchCount);
        }

        [Fact]
        public async Task Job24_ReloadingTheDataEmptiesTheCacheAndSaysSo()
        {
            JobApp.Start();
            var cache = JobApp.Resolve<quadaRa.Http.ICachingService>();
            // An entry cached before the reload; afterwards GetOrFetchObject must return the
            // fetched value, which shows the entry was removed.
            await cache.Insert("key", "cached");
            await JobApp.Resolve<IMvxNavigationService>().Navigate<GeneralViewModel>();
            var general = JobApp.WaitForTop<GeneralViewModel>();

            general.ReloadDataCommand.Execute();

            Assert.True(JobApp.Screen.WaitShown("toast: " + general.Translate("ReloadDataSuccess")), "no toast");
            Assert.Equal("fetched", await cache.GetOrFetchObject("key", Observable.Return("fetched")));
        }

        [Fact]
        public async Task Job25_AFloorBellToneChosenInTheDoorSettingsIsPreviewedKeptAndSentToTheGateway()
        {
            JobApp.Start();
            using var pushes = JobApp.StartPushes();
            using var gateway = new JobGateway();
            await LogIn(gateway);
            // The floor bell sent at first is Klingelton2.wav, the one selected when the page
            // opens.
            Assert.True(gateway.Logged("floor bell Klingelton2.wav"), "no notification info at first");
            var config = await Config();

            Tap(config, "DoorSettings");
            var door = JobApp.WaitForTop<IncomingCallsConfigViewModel>();
            door.IncomingCallsConfigViewItemSelectedCommand.Execute(door.IncomingCallsConfigViewItems.Single(i => i.Text == door.Translate("FloorBellRingtone")));
            var floorBell = JobApp.WaitForTop<FloorBellViewModel>();
            Assert.True(floorBell.SoundFileNames.Single(t => t.Name == "Klingelton2").IsSelected);
            floorBell.SoundFileNameSelectedCommand.Execute(floorBell.SoundFileNames.Single(t => t.Name == "Klingelton1"));
            // Choosing a tone plays it, which leaves a mediaplayer-*.wav file in the sound folder
            // of the data folder.
            Assert.True(Jobs.WaitFor(() => Directory.GetFiles(Path.Combine(AndroidHost.DataFolder, "sound"), "mediaplayer-*.wav").Length > 0), "no preview");
            await floorBell.GoBackCommand.ExecuteAsync();

            // Same instance: going back returns to the existing door settings page.
            Assert.Same(door, JobApp.WaitForTop<IncomingCallsConfigViewModel>());
            // The menu shows the tone without its extension, while the settings keep
            // "Klingelton1.wav".
            Assert.Equal("Klingelton1", door.IncomingCallsConfigViewItems.Single(i => i.Text == door.Translate("FloorBellRingtone")).OptionalText);
            Assert.True(gateway.Logged("floor bell Klingelton1.wav"), "the new tone is not sent to the gateway");
            JobApp.Start(restart: true);
            Assert.Equal("Klingelton1.wav", JobApp.Resolve<ISettingsService>().CurrentSettings.CurrentAudioSettings.FloorBellSound);
        }

        [Fact]
        public async Task Job26_TheLogShowsWhatTheAppDidAndFeedbackMailsItWithTheGatewaysLog()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            await LogIn(gateway);
            var config = await Config();

            Tap(config, "LogFiles");
            var log = JobApp.WaitForTop<LogViewModel>();
            // ToArray takes a snapshot, since log messages may be added while the poll reads them.
            Assert.True(Jobs.WaitFor(() => log.LogMessages.ToArray().Any(m => m.Caption.Contains("Login successful"))), "the login is not in the log");
            await log.GoBackCommand.ExecuteAsync();
            JobApp.WaitForTop<ConfigViewModel>();

            Tap(config, "Feedback");
            Assert.True(JobApp.Screen.WaitShown("mail: feedback@vendor.example"), "no mail");
            var cache = Xamarin.Essentials.FileSystem.CacheDirectory;
            // Feedback writes logs.zip and GatewayLog.txt to the cache directory; the zip must
            // hold entries and the text the gateway's SIP connection line.
            using (var logs = System.IO.Compression.ZipFile.OpenRead(Path.Combine(cache, "logs.zip")))
                Assert.NotEmpty(logs.Entries);
            Assert.Contains("SIP: connection from 127.0.0.1", File.ReadAllText(Path.Combine(cache, "GatewayLog.txt")));
        }

        [Fact]
        public async Task Job27_SevenQuickTapsOnTheImprintTurnOnDeveloperMode()
        {
            JobApp.Start();
            var config = await Config();

            Tap(config, "Imprint");
            var about = JobApp.WaitForTop<AboutViewModel>();
            Assert.False(string.IsNullOrEmpty(about.BuildVersion.Value));
            // Four taps, a 600 ms pause that resets the count, then three taps: only 3 count, so
            // developer mode stays off.
            for (var i = 0; i < 4; i++) about.TapForDevModeCommand.Execute();
            await Task.Delay(600); // too slow: the count starts again
            for (var i = 0; i < 3; i++) about.TapForDevModeCommand.Execute();
            Assert.False(JobApp.Resolve<IDeveloperModeService>().IsDevModeActive.Value);
            // Four more taps join the three for seven quick taps in a row, which turn developer
            // mode on and show a toast.
            for (var i = 0; i < 4; i++) about.TapForDevModeCommand.Execute();

            Assert.True(JobApp.Screen.WaitShown("toast: " + about.Translate("DevModeEntered")), "no toast");
            // A restart checks that developer mode was kept.
            JobApp.Start(restart: true);
            Assert.True(JobApp.Resolve<IDeveloperModeService>().IsDevModeActive.Value);
        }
    }
}
