using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.ViewModels;
using quadaRa.Core.ViewModels.Config;
using Xunit;

namespace quadaRa.Tests.Jobs
{
    /// <summary>
    /// Jobs 5 and 6: demo mode and its test call, against the gateway stand-in reached under the
    /// demo's fixed host names (DemoHosts). The demo's gateway offers no door calls, so that nothing
    /// registers over SIP with a demo host name, which only the web proxy maps to this machine.
    /// </summary>
    [Collection("Core")]
    public class DemoJobsTests
    {
        [Fact]
        public async Task Job5_DemoModeStandsInForTheGatewaysUntilQuittingLogsThemInAgain()
        {
            using var gateway = new JobGateway(); // the own gateway, with door calls
            using var demoGateway = new JobGateway(null, "--features", "PacketBox");
            using var demoHosts = new DemoHosts(demoGateway);
            JobApp.Start();
            var own = await JobApp.AddAccount(gateway);
            var navigation = JobApp.Resolve<IMvxNavigationService>();
            var galrero = JobApp.Resolve<IGalreRo>();
            var accounts = JobApp.Resolve<IAccountManager>();

            await navigation.Navigate<DemoModeStartViewModel>();
            JobApp.WaitForTop<DemoModeStartViewModel>().StartDemoModeCommand.Execute();

            JobApp.WaitForTop<RootTabViewModel>();
            Assert.True(demoGateway.Logged("demo: account"));
            Assert.True(Jobs.WaitFor(() => galrero.ActiveAccounts.Value.Count == 1 && galrero.ActiveAccounts.Value[0].IsDemoAccount), "the demo account is not the only one logged in");
            Assert.False(accounts.Accounts.Single(a => !a.IsDemoAccount).IsActive);

            await navigation.Navigate<ConnectionOverviewViewModel>(); // asks for a door-call account, which the demo has none of
            await navigation.Navigate<GeneralViewModel>();
            var general = JobApp.WaitForTop<GeneralViewModel>();
            Assert.True(Jobs.WaitFor(() => general.RequestDemoModeActive), "the demo switch is off"); // set from the active accounts on the task pool
            JobApp.OnMain(() => general.RequestDemoModeActive = false);

            Assert.True(Jobs.WaitFor(() => galrero.ActiveAccounts.Value.SequenceEqual(new[] { own })), "the own gateway is not logged in again");
            Assert.Equal(new[] { own }, accounts.Accounts);
            Assert.True(Jobs.WaitFor(() => !general.RequestDemoModeActive));
            // the own account's SIP client registers again, once: no second client of a replaced account object
            Assert.True(Jobs.WaitFor(() => gateway.Device.Sip.Registrations().Contains("user at")), "not registered again");
            await JobApp.Resolve<IGalreRo>().GetDoorCallAccount().Timeout(TimeSpan.FromSeconds(15));
            Assert.Single(gateway.Device.Sip.Registrations().Split('\n'), r => r.StartsWith("user at"));
        }
    
        [Fact]
        public async Task Job5_QuittingTheDemoWithoutAGatewayOfOnesOwnStartsOverAtTheLicence()
        {
            using var gateway = new JobGateway(null, "--features", "PacketBox");
            using var demoHosts = new DemoHosts(gateway);
            JobApp.Start();
            var navigation = JobApp.Resolve<IMvxNavigationService>();
            await navigation.Navigate<RootTabViewModel>();
            JobApp.WaitForTop<RootTabViewModel>();
            await navigation.Navigate<GeneralViewModel>();
            JobApp.WaitForTop<GeneralViewModel>();
            var demoSwitch = JobApp.Shown().OfType<Xamarin.Forms.Switch>().Single();
            Assert.True(await JobApp.Resolve<IDemoModeService>().StartDemoMode().Timeout(TimeSpan.FromSeconds(15)));
            // the switch shown follows the demo state, which the active accounts set later on the task pool
            Assert.True(Jobs.WaitFor(() => demoSwitch.IsToggled), "the demo switch is off");

            JobApp.OnMain(() => demoSwitch.IsToggled = false);

            JobApp.WaitForTop<EulaViewModel>();
            Assert.True(Jobs.WaitFor(() => JobApp.Pages.Length == 1), "the back stack is not cleared");
            Assert.Empty(JobApp.Resolve<IAccountManager>().Accounts);
            Assert.False(JobApp.Resolve<quadaRa.Core.Services.Settings.ISettingsService>().CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding);
        }

        [Fact]
        public async Task Job6_ATestCallRequestedInTenSecondsReachesTheGatewayAndLeavesAToast()
        {
            using var gateway = new JobGateway(null, "--features", "PacketBox");
            using var demoHosts = new DemoHosts(gateway);
            JobApp.Start();
            Assert.True(await JobApp.Resolve<IDemoModeService>().StartDemoMode().Timeout(TimeSpan.FromSeconds(15)));
            var navigation = JobApp.Resolve<IMvxNavigationService>();
            await navigation.Navigate<RootTabViewModel>();
            JobApp.WaitForTop<RootTabViewModel>();

            var toast = navigation.Navigate<RequestCallViewModel, Unit, IDisposable>(Unit.Default);
            var request = JobApp.WaitForTop<RequestCallViewModel>();
            request.TimeSelectedCommand.Execute(request.Times.Single(t => t.Time == 10));
            request.SubmitTestCallCommand.Execute();

            Assert.NotNull(await toast.WaitAsync(TimeSpan.FromSeconds(15)));
            Assert.True(gateway.Logged("asked for a test call in 10 s"));
            Assert.True(JobApp.Screen.WaitShown("toast: "));
            Assert.True(Jobs.WaitFor(() => !(JobApp.Top is RequestCallViewModel)), "the request page stays open");
        }
    }
}
