/*
 * End-to-end tests that drive the app's view models against a JobGateway. Each test starts the app
 * and adds an account with JobApp.AddAccount. It then restarts, edits, adds or deletes connections
 * and checks the account manager, the accounts IGalreRo has logged in and the SIP traffic the
 * gateway records. Asynchronous effects are polled with Jobs.WaitFor, and awaited observables are
 * bounded by a 15-second Timeout. Field values are set inside JobApp.OnMain. The xUnit Core
 * collection keeps these tests from running in parallel with others in that collection, since all
 * of them go through the static JobApp.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LanteVio.Protocols.SIP;
using MvvmCross.Navigation;
using quadaRa.Core.Services.Api;
using quadaRa.Core.ViewModels.AccountManagement;
using quadaRa.Core.ViewModels.Config;
using Xunit;

namespace quadaRa.Tests.Jobs
{
    /// <summary>Jobs 7 and 19: the gateway connections, kept and managed.</summary>
    [Collection("Core")]
    public class ConnectionJobsTests
    {
        [Fact]
        public async Task Job19_AfterARestartTheSavedGatewayIsLoggedInAndTheDoorCallAccountRegistersOverSip()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            await JobApp.AddAccount(gateway);

            // The second Start passes restart: true, so the account added above must come back
            // from what was saved, not from the first run.
            JobApp.Start(restart: true);
            var galrero = JobApp.Resolve<IGalreRo>();
            Assert.True(Jobs.WaitFor(() => galrero.ActiveAccounts.Value.Count == 1), "the saved account is not logged in");
            // Awaiting an observable yields its last element; Timeout makes the await throw a
            // TimeoutException if no account arrives within 15 seconds.
            var account = await galrero.GetDoorCallAccount().Timeout(TimeSpan.FromSeconds(15));

            Assert.True(Jobs.WaitFor(() => account.SipClient.CurrentStatus.Value == SIPClient.Status.Registered), "not registered");
            // The gateway's default user is "user", so its registration list must name that
            // account.
            Assert.Contains("user at", gateway.Device.Sip.Registrations());
            Assert.Equal(AccountStatus.Online, account.LastStatus);
        }
    
        /// <summary>The edit page gives an account without a SIP port the default 5061, where the app talks SIP over TLS.</summary>
        [Fact]
        public async Task Job7_EditingAConnectionReplacesTheAccountAndLogsItIn_AndDoorCallsRingOverTls()
        {
            // --users gives name:password pairs, so "other" with "pw" can log in; the gateway also
            // listens for SIP over TLS on 5061.
            using var gateway = new JobGateway(null, "--users", "user:secret,other:pw", "--sip-tls-port", "5061");
            JobApp.Start();
            // sipPort: false stores the account without a SIP port, which lets the edit page fill
            // in its default.
            await JobApp.AddAccount(gateway, sipPort: false);
            await JobApp.Resolve<IMvxNavigationService>().Navigate<ConnectionOverviewViewModel>();
            var overview = JobApp.WaitForTop<ConnectionOverviewViewModel>();
            var item = Assert.Single(overview.GatewayList.Value);
            Assert.Equal(gateway.Device.Settings.DeviceName, item.Name);

            overview.ToConnectionDetail.Execute(item);
            var edit = JobApp.WaitForTop<EditConnectionViewModel>();
            JobApp.OnMain(() =>
            {
                edit.Username.Value = "other";
                edit.Password.Value = "pw";
            });
            // The account was stored without a port, so this 5061 comes from the edit page's own
            // default.
            Assert.Equal(5061, edit.SipPort.Value);
            edit.ConnectCommand.Execute();

            JobApp.WaitForTop<ConnectionOverviewViewModel>();
            var account = Assert.Single(JobApp.Resolve<IAccountManager>().Accounts);
            // There is still exactly one account, now with the new user name and the port, so
            // editing replaced the account rather than adding a second one.
            Assert.Equal(("other", (int?)5061), (account.Username, account.SipPort));
            var galrero = JobApp.Resolve<IGalreRo>();
            // SequenceEqual demands that the edited account be the only one logged in; the old
            // account must not remain active beside it.
            Assert.True(Jobs.WaitFor(() => galrero.ActiveAccounts.Value.SequenceEqual(new[] { account })), "the edited account is not the one logged in");

            var doorCalls = await galrero.GetDoorCallAccount().Timeout(TimeSpan.FromSeconds(15));
            Assert.True(Jobs.WaitFor(() => doorCalls.SipClient.CurrentStatus.Value == SIPClient.Status.Registered), "not registered");
            Assert.True(gateway.Logged("(TLS)"), "not over TLS");
            gateway.Device.Sip.Ring();
            // Ring makes the gateway call the app; a 180 from "other" shows that the registration
            // of the edited account is the one that answers.
            Assert.True(gateway.Logged("180 Ringing from other"), "the door call does not ring");
        }

        /// <summary>Only the SIP port changes (none to the page's 5061): the old client ends and a new one registers over TLS.</summary>
        [Fact]
        public async Task Job7_EditingTheSipPortOfTheLoggedInAccountRegistersAgainOnTheNewPort()
        {
            using var gateway = new JobGateway(null, "--sip-port", "5060", "--sip-tls-port", "5061");
            JobApp.Start();
            await JobApp.AddAccount(gateway, sipPort: false);
            var galrero = JobApp.Resolve<IGalreRo>();
            await galrero.GetDoorCallAccount().Timeout(TimeSpan.FromSeconds(15));
            // The first registration, made before any edit, is in place before the port changes.
            Assert.True(Jobs.WaitFor(() => gateway.Device.Sip.Registrations().StartsWith("user at")), "not registered");
            await JobApp.Resolve<IMvxNavigationService>().Navigate<ConnectionOverviewViewModel>();
            var overview = JobApp.WaitForTop<ConnectionOverviewViewModel>();
            overview.ToConnectionDetail.Execute(Assert.Single(overview.GatewayList.Value));
            var edit = JobApp.WaitForTop<EditConnectionViewModel>();
            // Only the password is re-entered; the user name stays as stored, so the only change
            // is the port the page fills in.
            JobApp.OnMain(() => edit.Password.Value = "secret");
            edit.ConnectCommand.Execute();

            JobApp.WaitForTop<ConnectionOverviewViewModel>();
            Assert.True(gateway.Logged("(TLS)"), "no TLS connection after Connect");
            var tlsPort = gateway.Log.First(l => l.Contains("(TLS)")).Split(':').Last().Split(' ')[0];
            // No newline means exactly one registration is left, and it must carry the port of
            // that TLS connection followed by ";", so the registration over the old port has
            // ended.
            Assert.True(Jobs.WaitFor(() => gateway.Device.Sip.Registrations() is var r && !r.Contains('\n') && r.Contains($":{tlsPort};")),
                "not one registration, over TLS: " + gateway.Device.Sip.Registrations());
            gateway.Device.Sip.Ring();
            Assert.True(gateway.Logged("180 Ringing from user"), "the door call does not ring");
        }

        [Fact]
        public async Task Job7_AddingASecondAccountLeadsBackToTheListShowingBoth()
        {
            using var gateway = new JobGateway(null, "--users", "user:secret,other:pw");
            JobApp.Start();
            await JobApp.AddAccount(gateway);
            await JobApp.Resolve<IMvxNavigationService>().Navigate<ConnectionOverviewViewModel>();
            var overview = JobApp.WaitForTop<ConnectionOverviewViewModel>();

            overview.AddAccountCommand.Execute();
            // From the gateway search, the gateway is entered by address on the IP search page,
            // and Connect leads to the login page.
            await JobApp.WaitForTop<GatewaySearchViewModel>().NavigateIPGatewaySearchViewModelCommand.ExecuteAsync();
            var typed = JobApp.WaitForTop<IPGatewaySearchViewModel>();
            JobApp.OnMain(() => typed.Domain.Value = gateway.Url);
            typed.ConnectCommand.Execute();
            var login = JobApp.WaitForTop<LoginViewModel>();
            JobApp.OnMain(() =>
            {
                login.Username.Value = "other";
                login.Password.Value = "pw";
            });
            login.LoginCommand.Execute();

            // The same overview instance must come back, and the page stack must hold only that
            // page, so the add flow returned to the existing list instead of opening a new one.
            Assert.Same(overview, JobApp.WaitForTop<ConnectionOverviewViewModel>());
            Assert.Single(JobApp.Pages);
            Assert.True(Jobs.WaitFor(() => overview.GatewayList.Value.Count == 2), "the list does not show both accounts");
            Assert.True(Jobs.WaitFor(() => JobApp.Resolve<IGalreRo>().ActiveAccounts.Value.Count == 2));
        }

        /// <summary>The user name may have been edited, not saved, before Delete.</summary>
        [Theory]
        [InlineData(null)]
        [InlineData("someone")]
        public async Task Job7_DeletingTheLastConnectionLogsOutAndReturnsToTheGatewaySearch(string typedUsername)
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            await JobApp.AddAccount(gateway);
            await JobApp.Resolve<IMvxNavigationService>().Navigate<ConnectionOverviewViewModel>();
            var overview = JobApp.WaitForTop<ConnectionOverviewViewModel>();
            overview.ToConnectionDetail.Execute(overview.GatewayList.Value[0]);
            var edit = JobApp.WaitForTop<EditConnectionViewModel>();
            if (typedUsername != null)
                JobApp.OnMain(() => edit.Username.Value = typedUsername);

            // ActionCommand is the edit page's delete; on the last account it must lead back to
            // the gateway search.
            edit.ActionCommand.Execute();

            JobApp.WaitForTop<GatewaySearchViewModel>();
            // Waits for JobApp.Screen to show a "confirm:" entry.
            Assert.True(JobApp.Screen.WaitShown("confirm:"));
            // Empty in both cases, so an unsaved user name typed into the page does not keep the
            // stored account.
            Assert.Empty(JobApp.Resolve<IAccountManager>().Accounts);
            Assert.True(Jobs.WaitFor(() => JobApp.Resolve<IGalreRo>().ActiveAccounts.Value.Count == 0));
            Assert.True(Jobs.WaitFor(() => JobApp.Pages.Length == 1), "the back stack is not cleared");
        }
    }
}
