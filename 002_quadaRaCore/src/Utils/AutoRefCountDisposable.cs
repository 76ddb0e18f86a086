using System;
using System.Reactive.Disposables;

namespace quadaRa.Core.Utils
{
    public class AutoRefCountDisposable {
        private readonly RefCountDisposable _ref;
        private bool _active;

        public AutoRefCountDisposable(IDisposable disposable) {
            _ref = new RefCountDisposable(disposable, throwWhenDisposed: true);
        }

        /// <summary>
        /// The first call hands out a reference, then drops the primary one, so the wrapped
        /// resource is disposed once every handed-out disposable is disposed. After that a call throws
        /// ObjectDisposedException rather than hand out a reference to the disposed resource.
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
