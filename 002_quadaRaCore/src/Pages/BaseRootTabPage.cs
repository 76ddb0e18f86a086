/*
 * An abstract tabbed root page bound to a RootTabViewModel that keeps each tab view model's
 * IsTabSelected flag in step with the TabView's selected index. The flags are updated both when
 * code sets SelectedTabIndex and when the user switches tabs, through a subscription rebuilt
 * whenever the view model changes. The page also reports landscape or portrait size changes to a
 * manual orientation service and sends the hardware back button to view model navigation. Its
 * subscriptions belong to a Disposer that is released by Dispose or by the finalizer.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.CommunityToolkit.UI.Views;

namespace quadaRa.Core.Pages
{
    public abstract class BaseRootTabPage : MvxContentPage<RootTabViewModel>, IPageWithMvxViewModel, IDisposable
    {
        /// <summary>
        /// Owns the page's subscriptions; the "tabSelection" key lets the tab subscription be
        /// replaced without releasing the rest.
        /// </summary>
        private readonly Disposer _disposer;
        private IOrientationDetectionService _orientationService;
        /// <summary>
        /// Last view model seen by OnBindingContextChanged, which OnPropertyChanged compares
        /// against to catch a view model swap.
        /// </summary>
        protected object _previousDataContext;

        protected abstract TabView TabView { get; }
        
        protected BaseRootTabPage()
        {
            _disposer = new Disposer();
            _orientationService = Mvx.IoCProvider.Resolve<IOrientationDetectionService>();

            // UnapplyBindings runs when _disposer is disposed.
            Disposable.Create(UnapplyBindings)
                .DependsOn(_disposer);

            this.On<iOS>().SetUseSafeArea(true);
        }

        public int SelectedTabIndex
        {
            get => TabView.SelectedIndex;
            set
            {
                // With a null or empty items source the setter does nothing, which also keeps the
                // modulo below from dividing by zero.
                if ((TabView.TabItemsSource?.Count ?? 0) <= 0)
                {
                    return;
                }

                // Wraps a too-large index, so with 3 tabs a value of 4 becomes 1.
                value %= TabView.TabItemsSource.Count;

                int index = 0;
                // Entries that are not ITabViewModel are skipped but still counted, so index stays
                // equal to the list position.
                foreach (var tab in ViewModel.Tabs.Value.Select(x => x as ITabViewModel))
                {
                    if (tab != null)
                    {
                        tab.IsTabSelected.Value = index == value;
                    }
                    index++;
                }
                TabView.SelectedIndex = value;
                // SetSelectedViewModel reads TabView.SelectedIndex, so it has to run after the
                // assignment above.
                SetSelectedViewModel(value);
            }
        }

        /// <summary>
        /// Resolves the service again if the field is null.
        /// </summary>
        private IOrientationDetectionService OrientationService => _orientationService ?? (_orientationService = Mvx.IoCProvider.Resolve<IOrientationDetectionService>());

        ~BaseRootTabPage()
        {
            Dispose(byGC: true);
        }

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        /// <value>The orientation.</value>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// This last selected orientation can be locked
        /// </summary>
        public bool CanRotate
        {
            get => (bool)GetValue(CanRotateProperty);
            set => SetValue(CanRotateProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Recorded before the null check so that OnPropertyChanged stops calling back in for
            // the same view model, null included.
            _previousDataContext = ViewModel;

            // Releases the subscription tied to the previous view model before a new one is made.
            _disposer.Dispose("tabSelection");

            if (ViewModel == null)
            {
                return;
            }

            // Each emission of Tabs builds a fresh SelectionChanged observable, and Switch
            // unsubscribes the previous one, so at most one handler is attached to the TabView.
            ViewModel.Tabs.Select(_ => Observable.FromEventPattern<TabView.TabSelectionChangedEventHandler, TabSelectionChangedEventArgs>(h => TabView.SelectionChanged += h,
                                                                                                                 h => TabView.SelectionChanged -= h)
                                                 .StartWith())
                         .Switch()
                         .Subscribe(tab =>
                         {
                             // The flags are set from TabView.SelectedIndex inside
                             // SetSelectedViewModel.
                             SetSelectedViewModel(tab.EventArgs.NewPosition);
                         })
                         .DependsOn(_disposer, "tabSelection");
        }

        private void SetSelectedViewModel(int selectedTabIndex)
        {
            // Without a data context or a Tabs property there is nothing to flag.
            if (DataContext == null || ViewModel?.Tabs == null)
            {
                return;
            }

            for (int i = 0; i < ViewModel.Tabs.Value.Count; i++)
            {
                if (ViewModel.Tabs.Value[i] is ITabViewModel tabViewModel)
                {
                    tabViewModel.IsTabSelected.Value = TabView.SelectedIndex == i;
                }
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Reference comparison; after ViewModel is replaced, the next property change rebuilds
            // the tab subscription.
            if (_previousDataContext != ViewModel)
            {
                OnBindingContextChanged();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Zero or negative sizes reported during layout are ignored.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // Wider than tall counts as landscape: 800x400 gives LandscapeLeft, while a square
            // 500x500 gives Portrait.
            var uiTypeToSet = width > height ? UIType.LandscapeLeft : UIType.Portrait;
            // The orientation is pushed only when the current value lacks this flag and the
            // service can be set by hand.
            if (!OrientationService.CurrentOrientation.Has(uiTypeToSet) &&
                OrientationService is IManualOrientationDetectionService manualOrientationService)
            {
                manualOrientationService.SetOrientation(uiTypeToSet);
            }

            // Re-lays out every tab item for the new size, skipping null items.
            TabView.TabItems.ForEach(p => p?.ForceLayout());
        }

        //this fix was found on : https://github.com/xamarin/Xamarin.Forms/issues/3429#issuecomment-581044995
        protected override bool OnBackButtonPressed()
        {
            IBaseNavigationViewModel baseNavigationViewModel = ViewModel;
            if (baseNavigationViewModel == null)
            {
                return base.OnBackButtonPressed();
            }

            // While a view model is bound the method returns true whether or not it can go back,
            // so the platform never handles the press.
            if (baseNavigationViewModel.CanGoBack.Value)
            {
                baseNavigationViewModel.GoBackCommand.Execute();
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(byGC: false);
        }

        private void Dispose(bool byGC)
        {
            try
            {
                // Makes a second Dispose, or the finalizer after Dispose, do nothing.
                if (_disposer.IsDisposed)
                {
                    return;
                }
                _disposer.Dispose();
                // byGC marks the finalizer path in the log.
                if (byGC)
                {
                    Mvx.IoCProvider.Resolve<ILogger>().Log(GetType().Name + " disposing (caused by GC)", Models.Logger.LogLevel.Debug, category: Models.Logger.LogCategory.LifeCycle);
                }
                else
                {
                    Mvx.IoCProvider.Resolve<ILogger>().Log($"{GetType().Name} disposing", Models.Logger.LogLevel.Debug, category: Models.Logger.LogCategory.LifeCycle);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure here does not leave the
                // finalizer or the caller.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(ex, logLevel: Models.Logger.LogLevel.Error, category: Models.Logger.LogCategory.LifeCycle);
            }
        }

        protected override void OnAppearing()
        {
            Mvx.IoCProvider.Resolve<ILogger>().Log($"{GetType().Name} appearing", Models.Logger.LogLevel.Debug, category: Models.Logger.LogCategory.LifeCycle);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Mvx.IoCProvider.Resolve<ILogger>().Log($"{GetType().Name} disappearing", Models.Logger.LogLevel.Debug, category: Models.Logger.LogCategory.LifeCycle);
            base.OnDisappearing();
        }

        public IMvxViewModel PageViewModel
        {
            get => ViewModel;
            set
            {
                if (ViewModel != value)
                {
                    // A value that is not a RootTabViewModel sets ViewModel to null through the as
                    // cast.
                    ViewModel = value as RootTabViewModel;
                }
                // Keeps DataContext equal to ViewModel.
                if (DataContext != ViewModel)
                {
                    DataContext = ViewModel;
                }
            }
        }

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create("OrientationProperty", typeof(Orientation), typeof(RootTabPage), Orientation.Portrait, BindingMode.TwoWay);

        public static readonly BindableProperty CanRotateProperty =
            BindableProperty.Create("CanRotateProperty", typeof(bool), typeof(RootTabPage), true, BindingMode.TwoWay);
    }
}
