/*
 * Serves as the shared base for full-screen MvvmCross Forms pages bound to a TViewModel, handling
 * navigation-bar hiding, the iOS safe area, orientation reporting, back navigation and disposal.
 * Disposal runs through one CompositeDisposable: children added to the page and disposables passed
 * to DisposeMeToo are collected there and released together by Dispose or the finalizer. Size
 * allocation feeds the orientation service, and the back button is routed to a navigation view
 * model when one is bound. Lifecycle events are logged at debug level under the LifeCycle
 * category.
 */
using MvvmCross.Binding.BindingContext;
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System.Reactive.Disposables;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Models.Logger;

namespace quadaRa.Core.Pages
{
    public abstract class BaseContentPage<TView, TViewModel> : MvxContentPage<TViewModel>,
                                                               IPageWithMvxViewModel,
                                                               IDisposable,
                                                               IDisposer

                                                               where TView : class, IMvxBindingContextOwner
                                                               where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// Two-way bindable backing store for Orientation, defaulting to Portrait.
        /// </summary>
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create("OrientationProperty", typeof(Orientation), typeof(BaseContentPage<TView,TViewModel>), Pages.Orientation.Portrait, BindingMode.TwoWay);

        /// <summary>
        /// Backing store for CanRotate, true by default.
        /// </summary>
        public static readonly BindableProperty CanRotateProperty =
            BindableProperty.Create("CanRotateProperty", typeof(bool), typeof(BaseContentPage<TView, TViewModel>), true, BindingMode.TwoWay);

        /// <summary>
        /// Resolved in the constructor; the OrientationService getter re-resolves it lazily if it
        /// is ever null.
        /// </summary>
        private IOrientationDetectionService _orientationService;

        /// <summary>
        /// Last view model seen by OnBindingContextChanged, compared by reference in
        /// OnPropertyChanged to detect a swapped view model.
        /// </summary>
        private object _previousDataContext;

        private readonly CompositeDisposable _disposables;
        protected BaseContentPage()
        {
            _disposables = new CompositeDisposable();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            _orientationService = Mvx.IoCProvider.Resolve<IOrientationDetectionService>();

            // Wraps UnapplyBindings in a disposable and hands it to DependsOn with this page,
            // tying binding removal to the page's disposal chain.
            Disposable.Create(UnapplyBindings).DependsOn(this);
            IDeviceInfoService deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfoService>();
            
            ((ContentPage)this).On<iOS>().SetUseSafeArea(true);

            // On iOS devices without a home button the page takes the BackgroundBaseColor resource
            // and the constructor returns early, so the creation log line below is written only on
            // other devices.
            if (!deviceInfo.HasOnScreenHomeButton)
            {
                var os = Device.RuntimePlatform;
                if (os == Device.iOS)
                {
                    BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundBaseColor"];
                    return;
                }
            }

            Mvx.IoCProvider.Resolve<ILogger>().Log(GetType().Name + " created", level: LogLevel.Debug, category: LogCategory.LifeCycle);
        }

        private IOrientationDetectionService OrientationService => _orientationService ?? (_orientationService = Mvx.IoCProvider.Resolve<IOrientationDetectionService>());

        ~BaseContentPage()
        {
            Dispose(true);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public bool CanRotate
        {
            get => (bool)GetValue(CanRotateProperty);
            set => SetValue(CanRotateProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (DataContext is TViewModel)
            {
                _previousDataContext = ViewModel;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Any property change re-runs the binding-context handling when the current view model
            // is not the reference last recorded, so _previousDataContext catches up even when the
            // swap did not raise BindingContextChanged.
            if (DataContext is TViewModel && _previousDataContext != ViewModel)
            {
                OnBindingContextChanged();
            }

            base.OnPropertyChanged(propertyName);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //Make sure width and height actually have some value
            if (width <= 0 || height <= 0)
                return;

            // Wider than tall counts as landscape; e.g. 800 x 600 gives Landscape, while a square
            // 600 x 600 gives Portrait.
            UIType orientation = width > height ? UIType.Landscape : UIType.Portrait;

            // Only a manual detection service is given the new orientation, and only when its
            // current value does not already have it; other service kinds are not updated here.
            if (!OrientationService.CurrentOrientation.Has(orientation))

                if (OrientationService is IManualOrientationDetectionService manual)
                    manual.SetOrientation(orientation);
        }

        protected override bool OnBackButtonPressed()
        {
            // With a navigation view model bound, the press is always reported as handled, even
            // when CanGoBack is false, so the platform does not perform its own back navigation in
            // that case.
            if (ViewModel is IBaseNavigationViewModel baseNavigationViewModel)
            {
                if (baseNavigationViewModel.CanGoBack.Value)
                {
                    baseNavigationViewModel.GoBackCommand.Execute();
                }
                return true;

            }

            return base.OnBackButtonPressed();
        }

        ///<inheritdoc />
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            MakeSubViewsDependOnThis(child);
        }

        /// <summary>
        /// Recurses through nested Layout&lt;View&gt; children so every disposable descendant
        /// reachable through layouts is made dependent on this page, not only direct children.
        /// </summary>
        private void MakeSubViewsDependOnThis(Element child)
        {
            if (child is IDisposable disposable)
            {
                disposable.DependsOn(this);
            }

            if (child is Layout<View> layout)
            {
                layout.Children.ForEach(MakeSubViewsDependOnThis);
            }
        }

        public void DisposeMeToo(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        public void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// Guarded by the composite's own disposed flag, so repeated calls from Dispose and the
        /// finalizer release the collected disposables once; byGC only changes the log message.
        /// </summary>
        private void Dispose(bool byGC)
        {
            if (_disposables.IsDisposed)
            {
                return;
            }

            _disposables.Dispose();

            if (byGC)
            {
                Mvx.IoCProvider.Resolve<ILogger>().Log(GetType().Name + " disposing (caused by GC)", level: LogLevel.Debug, category: LogCategory.LifeCycle);
            }
            else
            {
                Mvx.IoCProvider.Resolve<ILogger>().Log(GetType().Name + " disposing", level: LogLevel.Debug, category: LogCategory.LifeCycle);
            }
        }

        public bool IsDisposed => _disposables.IsDisposed;

        protected override void OnAppearing()
        {
            Mvx.IoCProvider.Resolve<ILogger>().Log(GetType().Name + " appearing", level: LogLevel.Debug, category: LogCategory.LifeCycle);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Mvx.IoCProvider.Resolve<ILogger>().Log(GetType().Name + " disappearing", level: LogLevel.Debug, category: LogCategory.LifeCycle);
            base.OnDisappearing();
        }

        /// <summary>
        /// The setter casts directly, so assigning a view model of another type throws
        /// InvalidCastException; DataContext is then synced to the same instance.
        /// </summary>
        public IMvxViewModel PageViewModel
        {
            get => ViewModel;
            set
            {
                if(ViewModel != value)
                {
                    ViewModel = (TViewModel)value;
                }
                if(DataContext != ViewModel)
                {
                    DataContext = ViewModel;
                }
            }
        }
    }
}
