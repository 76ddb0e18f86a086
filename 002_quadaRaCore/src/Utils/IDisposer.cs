/*
 * Declares disposers. IDisposer reports whether it is disposed and accepts extra disposables;
 * IAdvancedDisposer adds disposables stored by key, to keep one per key or dispose by key.
 */
using quadaRa.Core.Utils;
using System;

namespace quadaRa.Core.Utils
{
    public interface IAdvancedDisposer : IDisposer
    {
        void KeepOnlyOne(IDisposable disposable, object key);
        void Dispose(params object[] keys);
    }

    public interface IDisposer : IDisposable
    {
        bool IsDisposed { get; }
        void DisposeMeToo(IDisposable disposable);
    }
}
