/*
 * Drives the app's root tab screen against a local test gateway. Each test starts the app, stores
 * an account for that gateway, navigates to RootTabViewModel and waits until it is on top. The
 * first test checks which tabs are built and that the settings command pushes the config screen.
 * The second answers the confirm dialog with "no", makes the app active so that a version warning
 * is raised, then restarts the app and checks what the version check returns afterwards.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.ViewModels;
using quadaRa.Core.ViewModels.Config;
using Xunit;

namespace quadaRa.Tests.Jobs
{
    /// <summary>Job 8: the main tabs.</summary>
    [Collection("Core")]
    public class MainTabsJobsTests
    {
        [Fact]
        public async Task Job8_TheTabsAreTheGatewaysFeatures_AndTheIconOpensTheSettings()
        {
            using var gateway = new JobGateway();
            JobApp.Start();
            await JobApp.AddAccount(gateway);

            await JobApp.Resolve<IMvxNavigationService>().Navigate<RootTabViewModel>();
            var root = JobApp.WaitForTop<RootTabViewModel>();

            // The tabs arrive asynchronously, so this polls until there are two before comparing
            // their types; the failure message reports the count last seen.
            Assert.True(Jobs.WaitFor(() => root.TabCount.Value == 2), "tabs: " + root.TabCount.Value);
            Assert.Equal(new[] { typeof(HomeViewModel), typeof(DeliveryViewModel) }, root.Tabs.Value.Select(t => t.GetType()));
            root.ShowConfigCommand.Execute();
            JobApp.WaitForTop<ConfigViewModel>();
        }

        [Fact]
        public async Task Job8_AnOldGatewayIsWarnedOfWhenTheAppIsActive_AndNotAgainAfterARestartWhenSoAnswered()
        {
            using var gateway = new JobGateway(null, "--software-version", "1.8.0", "--features", "PacketBox");
            JobApp.Start();
            await JobApp.AddAccount(gateway);
            JobApp.Screen.ConfirmAnswer = false; // "not again"
            await JobApp.Resolve<IMvxNavigationService>().Navigate<RootTabViewModel>();
            JobApp.WaitForTop<RootTabViewModel>();

            JobApp.SetState(ApplicationState.Active);
            Assert.True(JobApp.Screen.WaitShown("confirm: "), "no warning");

            // After the restart the stored account must be found again before the version check is
            // called directly.
            JobApp.Start(restart: true);
            Assert.True(Jobs.WaitFor(() => JobApp.Resolve<IGalreRo>().ActiveAccounts.Value.Count == 1));
            // Getting exactly the shared Disposable.Empty back is taken as the check doing nothing
            // once "not again" was answered.
            Assert.Same(Disposable.Empty, JobApp.Resolve<ICompatibilityService>().ValidateGatewayVersion());
        }
    }
}
