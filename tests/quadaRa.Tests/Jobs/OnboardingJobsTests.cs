/*
 * Walks the first-start flow: licence, finding a gateway by LAN search or by typed address,
 * logging in, the refused cases and the password reset. Each test starts the app through JobApp
 * and navigates straight to the screen under test, passing an AccountContainer whose ActionType
 * and Domain say what the screen is for. Because the view models work off the test thread, results
 * are awaited with WaitForTop and Jobs.WaitFor rather than read at once, and bound properties are
 * set through JobApp.OnMain. Alerts and confirms are seen as JobApp.Screen entries with prefixes
 * such as "alert: ", and effects on the gateway are seen through gateway.Logged.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Models.Config;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using quadaRa.Core.ViewModels.AccountManagement;
using Xunit;

namespace quadaRa.Tests.Jobs
{
    /// <summary>Jobs 1-4: the first start, from the licence to a logged-in gateway.</summary>
    [Collection("Core")]
    public class OnboardingJobsTests
    {
        [Fact]
        public async Task Job1_AcceptingTheLicenceOnAFirstStartLeadsToTheGatewaySearch()
        {
            JobApp.Start();
            // Runs the real app start, so the licence screen comes first when no licence has been
            // accepted.
            await JobApp.Resolve<IMvxAppStart>().StartAsync();

            var eula = JobApp.WaitForTop<EulaViewModel>();
            await eula.OkayCommand.ExecuteAsync();

            JobApp.WaitForTop<GatewaySearchViewModel>();
            // Accepting must also persist the flag, not only navigate.
            Assert.True(JobApp.Resolve<ISettingsService>().CurrentSettings.CurrentGeneralSettings.HasAcceptedEula);
        }

        [Fact]
        public async Task Job2_TheLanSearchListsTheGatewayAndTappingItOpensItsLogin()
        {
            // Port 1900 is the standard SSDP port, so the app's LAN search can discover this
            // gateway.
            using var gateway = new JobGateway(ssdpPort: 1900);
            JobApp.Start();
            await JobApp.Resolve<IMvxNavigationService>().Navigate<GatewaySearchViewModel, AccountContainer>(new AccountContainer { ActionType = AccountAction.Onboarding });

            var search = JobApp.WaitForTop<GatewaySearchViewModel>();
            // Discovery is asynchronous; the list is empty until the gateway has answered.
            Assert.True(Jobs.WaitFor(() => search.Gateways.Count > 0), "no gateway found");
            Assert.Equal(gateway.Device.Settings.DeviceName, search.Gateways[0].FriendlyName);
            search.Gateways[0].SelectGatewayCommand.Execute();

            var login = JobApp.WaitForTop<LoginViewModel>();
            Assert.True(Jobs.WaitFor(() => login.GatewayName.Value == gateway.Device.Settings.DeviceName));
        }

        [Fact]
        public async Task Job2_ATypedAddressIsCheckedOnItsPortAndOpensTheLogin()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            await JobApp.Resolve<IMvxNavigationService>().Navigate<IPGatewaySearchViewModel, AccountContainer>(new AccountContainer { ActionType = AccountAction.Onboarding });
            var typed = JobApp.WaitForTop<IPGatewaySearchViewModel>();

            // Nothing answers on this port, so the connect must fail with an alert.
            JobApp.OnMain(() => typed.Domain.Value = "http://127.0.0.1:" + JobGateway.FreeTcpPort());
            typed.ConnectCommand.Execute();
            Assert.True(JobApp.Screen.WaitShown("alert: "), "no alert for an address where nothing answers");
            // A failed check leaves the typed-address screen on top instead of navigating.
            Assert.Same(typed, JobApp.Top);

            JobApp.OnMain(() => typed.Domain.Value = gateway.Url);
            typed.ConnectCommand.Execute();

            var login = JobApp.WaitForTop<LoginViewModel>();
            Assert.True(Jobs.WaitFor(() => login.GatewayName.Value == gateway.Device.Settings.DeviceName));
        }

        [Fact]
        public async Task Job3_LoggingInStoresTheAccountAndShowsTheTabsAloneThenTheParcelBoxTutorial()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            await JobApp.Resolve<IMvxNavigationService>().Navigate<LoginViewModel, AccountContainer>(new AccountContainer { ActionType = AccountAction.Onboarding, Domain = gateway.Url });
            var login = JobApp.WaitForTop<LoginViewModel>();

            JobApp.OnMain(() =>
            {
                login.Username.Value = "user";
                login.Password.Value = "secret";
            });
            login.LoginCommand.Execute();

            JobApp.WaitForTop<RootTabViewModel>();
            // After login the tab root must be the only page, so back cannot return to the
            // onboarding screens.
            Assert.True(Jobs.WaitFor(() => JobApp.Pages.Length == 1), "the back stack is not cleared");
            var account = Assert.Single(JobApp.Resolve<IAccountManager>().Accounts);
            Assert.Equal(("user", gateway.Url), (account.Username, account.Domain));
            // The stored account also has to become active, which happens after the navigation.
            Assert.True(Jobs.WaitFor(() => JobApp.Resolve<IGalreRo>().ActiveAccounts.Value.Contains(account)));
            // the gateway has a parcel box: its tutorial follows, though the tab page is reloaded (appears anew) first
            Assert.True(Jobs.WaitFor(() => { JobApp.Appear(); return JobApp.Top is PacketBoxTutorialViewModel; }), "no parcel-box tutorial");
        }
    
        [Fact]
        public async Task Job3_AWrongPasswordAndAnAccountAlreadyAddedAreRefusedWithAnAlert()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            // An account for "user" already exists, so the second login attempt below is the
            // duplicate case.
            await JobApp.AddAccount(gateway);
            var container = new AccountContainer { ActionType = AccountAction.AddNew, Domain = gateway.Url };
            await JobApp.Resolve<IMvxNavigationService>().Navigate<LoginViewModel, AccountContainer>(container);
            var login = JobApp.WaitForTop<LoginViewModel>();

            JobApp.OnMain(() =>
            {
                login.Username.Value = "other";
                login.Password.Value = "wrong";
            });
            login.LoginCommand.Execute();
            Assert.True(JobApp.Screen.WaitShown("alert: "), "no alert for a wrong password");
            // The second attempt starts only once the first has finished loading.
            Assert.True(Jobs.WaitFor(() => !login.IsLoading));

            JobApp.OnMain(() =>
            {
                login.Username.Value = "user";
                login.Password.Value = "secret";
            });
            login.LoginCommand.Execute();
            // The first alert stays in Shown, so a second "alert: " entry is needed to prove the
            // duplicate was refused.
            Assert.True(Jobs.WaitFor(() => JobApp.Screen.Shown.Count(s => s.StartsWith("alert: ")) == 2), "no alert for a known account");

            Assert.Same(login, JobApp.Top);
            // Neither refusal may add an account.
            Assert.Single(JobApp.Resolve<IAccountManager>().Accounts);
        }

        [Fact]
        public async Task Job3_VerifyRefusesAGatewayWhoseParcelBoxIsOffline()
        {
            using var gateway = new JobGateway(null, "--offline", "/postbox");
            JobApp.Start();
            var galrero = JobApp.Resolve<IGalreRo>();

            // Verify is called on the API service directly, without any screen.
            await Assert.ThrowsAsync<PacketBoxApiNotAvailableException>(async () => await galrero.Verify(gateway.Url.ConvertToDomain(), "user", "secret".AsSecureString()));
        }

        [Fact]
        public async Task Job4_AResetRequestedFromTheLoginReachesTheGatewayAndClosesOnlyOnSuccess()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            await JobApp.Resolve<IMvxNavigationService>().Navigate<LoginViewModel, AccountContainer>(new AccountContainer { ActionType = AccountAction.Onboarding, Domain = gateway.Url });
            var login = JobApp.WaitForTop<LoginViewModel>();
            JobApp.OnMain(() => login.Username.Value = "someone");
            // The reset screen is opened from the login with the username typed so far.
            await login.ForgotPasswordCommand.ExecuteAsync();
            var forgot = JobApp.WaitForTop<ForgotPasswordViewModel>();

            // That username is carried over as the reset address.
            Assert.Equal("someone", forgot.Email.Value);
            forgot.ResetPasswordCommand.Execute();
            // A value that is not a mail address reaches the gateway and is refused there; the
            // screen stays open with an error.
            Assert.True(gateway.Logged("password reset refused for 'someone'"));
            Assert.True(JobApp.Screen.WaitShown("alert: "), "no error shown");
            Assert.Same(forgot, JobApp.Top);

            JobApp.OnMain(() => forgot.Email.Value = "someone@example.org");
            forgot.ResetPasswordCommand.Execute();

            Assert.True(gateway.Logged("password reset mail sent to someone@example.org"));
            JobApp.WaitForTop<LoginViewModel>();
            // After success the screen closes back to the login and its loading state is cleared.
            Assert.False(forgot.IsLoading);
        }
    }
}
