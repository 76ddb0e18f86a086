/*
 * Lets the user pick when a demo test call should arrive, submits that request and closes the view
 * model with a disposable result. The constructor builds a fixed list of delay options with the
 * first one preselected. TimeSelectedCommand moves the selection flag between items.
 * SubmitTestCallCommand sends the selected delay to the demo-mode service. It then either closes
 * the view model, handing over a toast when the call is delayed, or shows an error alert and stays
 * open.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Utils;
using static quadaRa.Core.Resources.Strings;

namespace quadaRa.Core.ViewModels{
    /// <summary>
    /// Opened with no meaningful input and closed with an IDisposable, which the caller receives as
    /// the navigation result.
    /// </summary>
    public class RequestCallViewModel : BaseNavigationViewModel,
        IMvxViewModel<Unit, IDisposable>
    {
        private readonly IDemoModeService _demoModeService;
        private readonly IUserDialogs _userDialogs;
        
        public ObservableCollection<TimeViewItem> Times { get; private set; }
        public ReactiveCommand<TimeViewItem> TimeSelectedCommand { get; private set; }
        public ReactiveCommand SubmitTestCallCommand { get; private set; }
        public ReactiveProperty<TimeViewItem> CurrentSelectedTime { get; private set; }
        public ReactiveProperty<bool> IsLoading { get; private set; }

        public RequestCallViewModel(IDemoModeService demoModeService, IUserDialogs userDialogs, IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            _userDialogs = userDialogs;
            _demoModeService = demoModeService;
            CanGoBack.Value = true;
            Times = GenerateTimeViewItems();
            TimeSelectedCommand = new ReactiveCommand<TimeViewItem>(OnTimeSelected);
            SubmitTestCallCommand = new ReactiveCommand(async () => await OnSubmitTestCall());
            // Starts on the first option, the direct call, which GenerateTimeViewItems also marks
            // selected, so OnTimeSelected always has a previous item to unselect.
            CurrentSelectedTime = new ReactiveProperty<TimeViewItem>(this, nameof(CurrentSelectedTime), Times.FirstOrDefault());
            IsLoading = new ReactiveProperty<bool>(this, nameof(IsLoading));
        }

        /// <summary>
        /// Clears the flag on the old item before replacing it and then sets it on the new one, so
        /// only one item stays flagged; selecting the current item again leaves it flagged.
        /// </summary>
        private void OnTimeSelected(TimeViewItem item)
        {
            CurrentSelectedTime.Value.IsSelected = false;
            CurrentSelectedTime.Value = item;
            CurrentSelectedTime.Value.IsSelected = true;
        }
       
        enum Disposables{
            TestCallToast
        }
        private async Task OnSubmitTestCall()
        {
            IsLoading.Value = true;
            // Waits only for the first value the service's observable emits; the loading flag
            // covers just this request.
            var success = await _demoModeService.RequestDemoCall(CurrentSelectedTime.Value.Time).FirstAsync();
            IsLoading.Value = false;
            if (success)
            {
                // Only the direct option has a delay under 10, so it closes without a toast.
                // Choosing the 60-second option instead shows the translated notice for 3 seconds
                // and passes the toast's disposable to the caller, who can dismiss it.
                if (CurrentSelectedTime.Value.Time >= 10)
                {
                    try
                    {
                        await Return(_userDialogs
                            .Toast(ToastConfigUtils.CreateInfoConfig(Translate("TestCallExpectedInX", CurrentSelectedTime.Value.Name),
                                TimeSpan.FromSeconds(3))));
                    }
                    catch (Exception e)
                    {
                        //toast might crash on older ios version
                    }
                }
                else
                {
                    await Return(Disposable.Empty);
                }
            }
            else
            {
                await ShowRequestErrorAlert();
            }
        }
    
        /// <summary>
        /// Delays are in seconds: 1, 10, 60, 600 and 3600; only the first item starts selected.
        /// </summary>
        private ObservableCollection<TimeViewItem> GenerateTimeViewItems()
        {
            return new ObservableCollection<TimeViewItem>
            {
                new TimeViewItem(Translate("TestCallDirect"), 1, true),
                new TimeViewItem(Translate("TestCallIn10Seconds"), 10),
                new TimeViewItem(Translate("TestCallIn60Seconds"), 60),
                new TimeViewItem(Translate("TestCallIn10Minutes"), 60*10),
                new TimeViewItem(Translate("TestCallIn1Hour"), 60*60)
            };
        }

        private async Task ShowRequestErrorAlert()
        {
            await _userDialogs.AlertAsync(Translate("TestCallRequestErrorDescription"), Translate("TestCallRequestError"), Translate("OK"));
        }
        

        public void Prepare(Unit parameter)
        {
        }
        
        /// <summary>
        /// Closes this view model and returns the given disposable as its result, so whoever
        /// awaited the navigation takes over disposing it.
        /// </summary>
        private Task<bool> Return(IDisposable owenershipToThisDisposable) => NavigationService.Close(this, owenershipToThisDisposable);
    }
}
