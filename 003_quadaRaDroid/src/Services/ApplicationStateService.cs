/*
 * Exposes the application state held by the activity helper service to the shared core layer,
 * resolving that helper lazily from the MvvmCross container. The state observable and the last
 * known state are read straight from the helper. GetCurrentApplicationState reads the state on a
 * thread-pool task and falls back to Background when no helper can be resolved.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using quadaRa.Core.Common;
using quadaRa.Droid.Services.ActivityHelper;
using Observable = System.Reactive.Linq.Observable;

namespace quadaRa.Droid.Services
{
    public class ApplicationStateService : Core.Services.IApplicationStateService
    {
        private IActivityHelperService _activityHelperService;

        public IActivityHelperService ActivityHelperService
        {
            get
            {
                // A failed lookup leaves the field null, so each later access tries the container
                // again.
                if (_activityHelperService == null)
                {
                    MvvmCross.Mvx.IoCProvider.TryResolve(out _activityHelperService);
                }
             
                return _activityHelperService;
            }
            
        }
        
        public IObservable<ApplicationState> OnApplicationStateChanged => ActivityHelperService.OnAppStateChanged;
        public ApplicationState LastKnownState => ActivityHelperService.AppState;

        public Task<ApplicationState> GetCurrentApplicationState()
        {
            return Task.Run(() =>
            {
                var activity = ActivityHelperService;
                if (activity != null)
                {
                    return activity.AppState;
                }

                return ApplicationState.Background;
            });
        }
    }
}
