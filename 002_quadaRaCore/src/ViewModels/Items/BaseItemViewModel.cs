/*
 * Base for list-item view models that wrap one model object in Item, translate text through the
 * IoC text provider, and own a set of disposables that Dispose or the finalizer releases together.
 */
using System;
using System.Reactive.Disposables;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.ViewModels;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels.Items
{
    public abstract class BaseItemViewModel<T> : MvxNotifyPropertyChanged, IDisposer
    {
        private IMvxTextProvider _textProvider;
        /// <summary>
        /// Resolved on first use, so an item can be built before any text is translated.
        /// </summary>
        private IMvxTextProvider TextProvider => _textProvider ?? (_textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>());

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public T Item { get; protected set; }

        public BaseItemViewModel(T item)
        {
            Item = item;
        }

        ~BaseItemViewModel()
        {
            Dispose();
        }

        public void DisposeMeToo(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        public void Dispose()
        {
            // After this, CompositeDisposable disposes anything later passed to DisposeMeToo
            // straight away.
            _disposables.Dispose();
        }

        public bool IsDisposed => _disposables.IsDisposed;

        protected string Translate(string key, params object[] args) => TextProvider.GetText(null, null, key, args);
    }
}
