/*
 * Tracks disposables in one Rx CompositeDisposable so they can be released together, with a
 * string-keyed dictionary for items that must be replaced or released one at a time. A keyed item
 * lives in both collections: the dictionary finds it by key and the composite disposes it.
 * Dictionary access is locked on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace quadaRa.Core.Utils
{
    /// <summary>
    /// Subscriptions <see cref="ISubscription"/> are must to be disposed post subscription so avoid leak
    /// </summary>
    public class Disposer : IAdvancedDisposer
    {
        #region FIELDS

        private CompositeDisposable _disposables = new CompositeDisposable();
        private Dictionary<string, IDisposable> _keyDisposables = new Dictionary<string, IDisposable>();

        private CompositeDisposable Disposables
        {
            get { return _disposables ?? (_disposables = new CompositeDisposable()); }
        }

        private Dictionary<string, IDisposable> KeyDisposables
        {
            get { return _keyDisposables ?? (_keyDisposables = new Dictionary<string, IDisposable>()); }
        }
        #endregion FIELDS

        #region DTOR

        ~Disposer()
        {
            Dispose();
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Reports false until the composite has been disposed; once it is true, Dispose does
        /// nothing further.
        /// </summary>
        public virtual bool IsDisposed => _disposables?.IsDisposed ?? false;

        public virtual void Dispose()
        {
            if (IsDisposed)
                return;

            // After this, the composite disposes anything passed to DisposeMeToo or KeepOnlyOne
            // right away instead of keeping it.
            Disposables.Dispose();
            _keyDisposables?.Clear();
        }

        public virtual void DisposeMeToo(IDisposable disposable)
        {
            Disposables.Add(disposable);
        }

        /// <summary>
        /// Disposes and forgets the disposables kept under the given keys
        /// </summary>
        /// <param name="keysOfSerialDisposable"></param>
        public virtual void Dispose(params object[] keysOfSerialDisposable)
        {
            foreach (var key in keysOfSerialDisposable)
            {
                IDisposable target;

                lock (KeyDisposables)
                {
                    // Keys are compared by their string form, so 5 and "5" name the same entry.
                    target = KeyDisposables.TryGetValue($"{key}", out var disposable) && KeyDisposables.Remove($"{key}")
                        ? disposable
                        : null;
                }

                if (target == null)
                    continue;

                // CompositeDisposable.Remove also disposes the item it removes; keys that are not
                // found are skipped.
                Disposables.Remove(target);
            }
        }

        public virtual void KeepOnlyOne(IDisposable disposable, object key)
        {
            // Releasing the old entry first keeps Dictionary.Add from throwing when the same key
            // is used again.
            Dispose(key);
            lock (KeyDisposables)
            {
                KeyDisposables.Add($"{key}", disposable);
            }

            Disposables.Add(disposable);
        }

        public virtual void Clear()
        {
            // Disposes and drops every item in the composite, but the composite stays usable for
            // new items.
            Disposables.Clear();
        }
        #endregion IDisposable Support
    }
}
