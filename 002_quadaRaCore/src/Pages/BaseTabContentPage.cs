/*
 * Mirrors the full-page base for content views used as tab contents: it derives from
 * MvxContentView rather than a page, but keeps the same orientation handling, binding-context
 * tracking and CompositeDisposable-based disposal. Children added to the view and disposables
 * passed to DisposeMeToo are released together when Dispose or the finalizer runs. Unlike the page
 * variant it sets no safe-area option, handles no back button, and logs only disposal.
 */
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using System.Reactive.Disposables;
using System;
using MvvmCross.Plugin.Messenger;
using MvvmCross.WeakSubscription;
using quadaRa.Core.Models.Logger;

namespace quadaRa.Core.Pages
{
    public abstract class BaseTabContentPage<TView, TViewModel> : MvxContentView<TViewModel>,
                                                               IPageWithMvxViewModel,
                                                               IDisposable,
                                                               IDisposer

                                                               where TView : class, IMvxBindingContextOwner
                                                               where TViewModel : class, IMvxViewModel
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create("OrientationProperty", typeof(Orientation), typeof(BaseContentPage<TView,TViewModel>), Pages.Orientation.Portrait, BindingMode.TwoWay);

        public static readonly BindableProperty CanRotateProperty =
            BindableProperty.Create("CanRotateProperty", typeof(bool), typeof(BaseContentPage<TView, TViewModel>), true, BindingMode.TwoWay);

        private IOrientationDetectionService _orientationService;

        private object _previousDataContext;

        private readonly CompositeDisposable _disposables;
        protected BaseTabContentPage()
        {
            _disposables = new CompositeDisposable();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // Resolved eagerly; OrientationService below re-resolves only if this is null.
            _orientationService = Mvx.IoCProvider.Resolve<IOrientationDetectionService>();

            // UnapplyBindings is wrapped as a disposable and passed to DependsOn with this view,
            // linking binding removal to its disposal.
            Disposable.Create(UnapplyBindings).DependsOn(this);

            IDeviceInfoService deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfoService>();


            // On iOS without a home button the view takes the BackgroundBaseColor resource; there
            // is no early return here and no creation log either way.
            if (!deviceInfo.HasOnScreenHomeButton)
            {
                var os = Device.RuntimePlatform;
                if (os == Device.iOS)
                {
                    BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundBaseColor"];
                }
            }
        }

        private IOrientationDetectionService OrientationService => _orientationService ?? (_orientationService = Mvx.IoCProvider.Resolve<IOrientationDetectionService>());

        ~BaseTabContentPage()
        {
            Dispose(true);
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool CanRotate
        {
            get { return (bool)GetValue(CanRotateProperty); }
            set { SetValue(CanRotateProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (DataContext is TViewModel)
            {
                // Records DataContext itself rather than ViewModel; OnPropertyChanged compares
                // against the same property.
                _previousDataContext = DataContext;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Re-runs binding-context handling on any property change once DataContext holds a
            // different TViewModel instance than the one last recorded.
            if (DataContext is TViewModel && _previousDataContext != DataContext)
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

            // e.g. 1024 x 768 yields Landscape; equal sides yield Portrait.
            UIType orientation = width > height ? UIType.Landscape : UIType.Portrait;

            // Passes the orientation only to a manual detection service whose current orientation
            // lacks it.
            if (!OrientationService.CurrentOrientation.Has(orientation))

                if (OrientationService is IManualOrientationDetectionService manual)
                    manual.SetOrientation(orientation);
        }

        ///<inheritdoc />
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            MakeSubViewsDependOnThis(child);
        }

        /// <summary>
        /// Walks nested Layout&lt;View&gt; children recursively so disposable descendants, not just
        /// direct children, depend on this view.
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
        /// Returns at once when the composite is already disposed, so Dispose followed by the
        /// finalizer releases children once and logs once.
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

        public IMvxViewModel PageViewModel
        {
            // The getter reads DataContext, so any IMvxViewModel set there is returned even if it
            // is not a TViewModel; a context that is not a view model gives null.
            get => DataContext as IMvxViewModel;
            set
            {
                // The setter uses as, so a value of another type sets ViewModel to null rather
                // than throwing, and DataContext follows.
                if (ViewModel != value)
                {
                    ViewModel = value as TViewModel;
                }
                if (DataContext != ViewModel)
                {
                    DataContext = ViewModel;
                }
            }
        }
    }
}
