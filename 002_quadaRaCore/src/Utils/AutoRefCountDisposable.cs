using System;
using System.Reactive.Disposables;

namespace quadaRa.Core.Utils
{
    public class AutoRefCountDisposable {
        private readonly RefCountDisposable _ref;
        private bool _active;

        public AutoRefCountDisposable(IDisposable disposable) {
            _ref = new RefCountDisposable(disposable);
        }

        /// <summary>
        /// The first call hands out a reference, then drops the primary one, so the wrapped
        /// resource is disposed once every handed-out disposable is disposed.
        /// </summary>
        public IDisposable GetDisposable() {
            try {
                return _ref.GetDisposable();
            }
            finally {
                if (!_active)
                {
                    _active= true;
                    _ref.Dispose();
                }
            }
        }

        public bool IsDisposed => _ref.IsDisposed;
    }
}
