/*
 * A Xamarin.Forms view with a red background that collects IDisposable objects and disposes all of
 * them together when it is disposed, alongside an event-args type carrying a width and height.
 */
using System;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using quadaRa.Core.Utils;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    public class MediaViewEventArgs : EventArgs
    {
        public double Width;
        public double Height;
    }
    
    public class MediaView : View, IDisposer
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public MediaView()
        {
            BackgroundColor = Color.Red;
        }
        

        /// <summary>
        /// Once the view is disposed, CompositeDisposable disposes any newly added item
        /// immediately.
        /// </summary>
        public void DisposeMeToo(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }

        public bool IsDisposed => _disposables.IsDisposed;
    }
}
