/*
 * Exposes developer mode as a reactive property seeded from the general settings, and writes each
 * later change back to settings and saves them until the service is disposed.
 */
using System;
using System.Reactive.Linq;
using quadaRa.Core.Common;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Demo
{
    public class DeveloperModeService : IDeveloperModeService, IDisposable
    {
        private readonly Disposer _disposer = new Disposer();

        public DeveloperModeService(ISettingsService settingsService)
        {
            IsDevModeActive = new ReactiveProperty<bool>(settingsService.CurrentSettings.CurrentGeneralSettings
                .IsDeveloperModeActive);

            // Skip(1) ignores the first emitted value, so only later changes are stored; the
            // subscription ends when _disposer is disposed.
            IsDevModeActive.Skip(1).Subscribe(active =>
            {
                settingsService.CurrentSettings.CurrentGeneralSettings.IsDeveloperModeActive = active;
                settingsService.Save();
            }).DependsOn(_disposer);
        }

        public IReactiveProperty<bool> IsDevModeActive { get; }

        public void Dispose()
        {
            _disposer.Dispose();
        }
    }
}
