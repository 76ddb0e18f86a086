/*
 * Shared base for the app's view models, supplying translation, an in-page toast and lifetime
 * management for subscriptions. Subscriptions tied to ViewModelVisibility are dropped each time
 * the view disappears. Those tied to ViewModelLifeTime, the keyed Disposer entries and the toast
 * timer are released only in Dispose. Dispose also cancels a CloseCompletionSource that has not
 * completed, and the finalizer can run it.
 */
namespace quadaRa.Core.ViewModels
{
    #region

    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using MvvmCross.ViewModels;
    using Common;
    using Models.Logger;
    using MvvmCross;
    using MvvmCross.Localization;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using Services.Logger;
    using Utils;
    using Xamarin.Forms;

    #endregion

    public abstract class BaseViewModel : MvxNavigationViewModel, IAdvancedDisposer
    {
        private readonly SerialDisposable _toastDisposable;
        private readonly IMvxTextProvider _textProvider;
        private readonly ILogger _logger;

        public bool IsDisposed { get; private set; }
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        protected readonly CompositeDisposable ViewModelVisibility = new CompositeDisposable();
        protected readonly CompositeDisposable ViewModelLifeTime = new CompositeDisposable();

        private readonly Disposer _disposer = new Disposer();

        protected BaseViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
            // The logger and text provider are resolved from the IoC container, so both must be
            // registered before any view model is constructed.
            _logger = Mvx.IoCProvider.Resolve<ILogger>();
            _textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>();

            CloseCompletionSource = new TaskCompletionSource<object>();

            ToastVisible = new ReactiveProperty<bool>(this, nameof(ToastVisible));
            ToastText = new ReactiveProperty<string>(this, nameof(ToastText), "");
            // The string converts implicitly to an ImageSource, which makes the error icon the
            // default toast image.
            ToastSource = new ReactiveProperty<ImageSource>(this, nameof(ToastSource), "ic_error.png");
            _toastDisposable = new SerialDisposable();
        }

        /// <summary>
        /// Runs the full Dispose when the object is collected without having been disposed.
        /// </summary>
        ~BaseViewModel()
        {
            Dispose();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _logger.Log($"{GetType().Name} appeared", LogLevel.Debug, LogCategory.LifeCycle);
        }

        public override void ViewDisappeared()
        {
            _logger.Log($"{GetType().Name} disappeared", LogLevel.Debug, LogCategory.LifeCycle);
            base.ViewDisappeared();
            // Clear disposes the visibility subscriptions but keeps the container usable for the
            // next appearance; only Dispose releases it for good.
            ViewModelVisibility.Clear();
        }

        public virtual void Dispose()
        {
            IsDisposed = true;
            _disposer.Dispose();
            ViewModelVisibility.Dispose();
            ViewModelLifeTime.Dispose();
            _toastDisposable.Dispose();

            // Cancelling lets code awaiting CloseCompletionSource.Task finish when the view model
            // is disposed without a result being set.
            if (CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted && !CloseCompletionSource.Task.IsFaulted)
            {
                CloseCompletionSource?.TrySetCanceled();
            }

            _logger.Log($"{GetType().Name} disposed", LogLevel.Debug, LogCategory.LifeCycle);
        }

        /// <summary>
        /// Disposes only the Disposer entries registered through KeepOnlyone under the given keys.
        /// </summary>
        public virtual void Dispose(params object[] keysOfSerialDisposable)
        {
            _disposer.Dispose(keysOfSerialDisposable);
        }

        /// <summary>
        /// Ties the disposable to ViewModelLifeTime, so it is released when Dispose runs.
        /// </summary>
        public virtual void DisposeMeToo(IDisposable disposable)
        {
            disposable.DependsOn(ViewModelLifeTime);
        }

        public virtual void KeepOnlyOne(IDisposable disposable, object key)
        {
            _disposer.KeepOnlyOne(disposable, key);
        }

        public string Translate(string key, params object[] args) => _textProvider.Translate(key, args);

        public ReactiveProperty<bool> ToastVisible { get; }
        public ReactiveProperty<ImageSource> ToastSource { get; }
        public ReactiveProperty<string> ToastText { get; }

        protected void ShowToast(string imageUri, string text, TimeSpan? time = null)
        {
            // The toast is hidden, updated and shown again, then hidden when the timer fires after
            // time, which defaults to four seconds. Because the subscription is bound to the
            // SerialDisposable, a new toast replaces an earlier toast's pending timer and gets its
            // full duration.
            Observable.Timer(time ?? TimeSpan.FromSeconds(4), Schedulers.TaskPool)
                .Prepare(() =>
                {
                    ToastVisible.Value = false;
                    ToastText.Value = text;
                    ToastSource.Value = imageUri;
                    ToastVisible.Value = true;
                })
                .Subscribe(x => ToastVisible.Value = false)
                .DependsOn(_toastDisposable);
        }

    }
}
