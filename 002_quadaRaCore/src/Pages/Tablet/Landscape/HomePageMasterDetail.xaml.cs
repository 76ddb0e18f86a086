/*
 * Tablet landscape home page whose detail area shows either a call or a news detail view,
 * depending on the view model's current Detail value. A call detail's fullscreen command toggles
 * IsFullscreen. Each toggle stops the call's mailbox playback, shows or hides the fullscreen
 * overlay, and moves playback to the fullscreen player or back to the main one. Subscriptions are
 * tied with DependsOn to the page or to one of its SerialDisposable fields.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross;
using quadaRa.Core.Common;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using quadaRa.Core.ViewModels.Items;
using quadaRa.Core.Views;

namespace quadaRa.Core.Pages.Tablet.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageMasterDetail : BaseTabContentPage<HomePageMasterDetail, HomeViewModel>
    {
        private readonly SerialDisposable _fullscreenDisposable;
        private readonly SerialDisposable _playerDisposable;
        private readonly SerialDisposable _callListDisposable;
        private readonly SerialDisposable _detailSwitchDisposable;
        private readonly SerialDisposable _selectionDisposable;
        
        public HomePageMasterDetail()
        {
            try
            {
                InitializeComponent();

                _fullscreenDisposable = new SerialDisposable().DependsOn(this);
                _playerDisposable = new SerialDisposable().DependsOn(this);
                _callListDisposable = new SerialDisposable().DependsOn(this);
                _detailSwitchDisposable = new SerialDisposable().DependsOn(this);
                _selectionDisposable = new SerialDisposable().DependsOn(this);
                IsFullscreen = new ReactiveProperty<bool>();

                // The toggle only does anything while the detail is a call detail. Stopping the
                // mailbox runs before the visibility and player changes, which are made on the UI
                // thread.
                IsFullscreen.Select(_ => ViewModel?.Detail?.Value as CallDetailViewModel)
                    .WhereNotNull()
                    .Do(vm => vm.StopMailboxCommand.Execute())
                    .Schedule(CreateOn.TaskPool)
                    .Schedule(NextOn.UI)
                    .Do(_ => FullscreenView.IsVisible = IsFullscreen.Value)
                    .Subscribe(_ =>
                    {
                        if (IsFullscreen.Value)
                            CallDetailView.UsePlayer(FullscreenPlayer);
                        else
                            CallDetailView.ResetToMainPlayer();
                    })
                    .DependsOn(this);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the page can exist with these fields left
                // unset.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(ex);
            }
        }
        
        public ReactiveProperty<bool> IsFullscreen { get; }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            // A null view model gets no detail or fullscreen subscriptions.
            if(DataContext is MvvmCross.ViewModels.MvxNullViewModel) return;
            
            // StartWith emits null first, so both detail views start hidden until a detail
            // arrives.
            ViewModel?.Detail?
                .StartWith(default(IDetailViewModel))
                .Schedule(NextOn.UI)
                .Subscribe(vm =>
                {
                    CallDetailView.IsVisible = vm is CallDetailViewModel;
                    NewsDetailView.IsVisible = vm is NewsDetailViewModel;
                })
                .DependsOn(_detailSwitchDisposable);

            ViewModel?.Detail?
                .Select(x => x as CallDetailViewModel)
                .WhereNotNull()
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(details => 
                {
                    // Each press flips the flag. Disposing this subscription resets it to false,
                    // so the page does not stay fullscreen with a stale detail.
                    details.FullscreenCommand
                        .OnDispose(() => IsFullscreen.Value = false)
                        .Subscribe(_ => IsFullscreen.Value = !(bool)IsFullscreen)
                        .DependsOn(_fullscreenDisposable);
                })
                .DependsOn(this);

            if(ViewModel != null )
            {
                // An Unseen filter selects the right button; any other filter value selects the
                // left one.
                FilterSwitch.CurrentSelection = ViewModel.Filter.Value == FilterMask.Unseen
                    ? SwitchButtonSelection.Right
                    : SwitchButtonSelection.Left;
            }
        }
    }
}
