/*
 * Timed locking that always hands back an IDisposable handle: LockAsync waits on the SemaphoreSlim
 * of a pooled token, while Lock enters the Monitor of any reference object. Tokens sit in a
 * shared, growable array indexed by their Id, and disposing a token frees its slot for reuse. On
 * timeout the caller chooses between a DeadLockException and a null handle.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace quadaRa.Core.Common
{
	public static class Locker
	{
		public interface ILockToken : IDisposable
		{
			int Id { get; }
		}

		private static readonly object _poolLock = new object();
		private static volatile int nextId = 0;
		/// <summary>
		/// Slot index equals token Id; empty or disposed slots are free.
		/// </summary>
		private static LockToken[] semaphorePool = new LockToken[100];

		public class DeadLockException : Exception
		{
			public DeadLockException(string message) : base(message)
			{
			}
		}

		public const int DefaultTimeoutMS = 30000;

		private static LockToken GetNewToken()
		{
			//we preferably want to reuse a token that has been dispose
			//this avoids re-creating the sempahore slim (which is expensive)
			lock (_poolLock)
			{
				try
				{
					// The increment in finally can overrun the end, so wrap first.
					nextId %= semaphorePool.Length;

					int i = 0;
					// Scan at most one lap for an empty or disposed slot.
					for (; i < semaphorePool.Length && (semaphorePool[nextId] != null && !semaphorePool[nextId].IsDisposed); i++)
					{
						nextId = ((nextId + 1) % semaphorePool.Length);
					}

					// No free slot: grow by 100 and take the first new slot, e.g. 100 live tokens
					// yield Id 100 in a 200-slot array.
					if (i == semaphorePool.Length)
					{
						var newPool = semaphorePool;
						semaphorePool = new LockToken[newPool.Length + 100];
						Array.Copy(newPool, semaphorePool, newPool.Length);
						nextId = newPool.Length;
					}

					//create a new semaphore
					return semaphorePool[nextId] = new LockToken(nextId);
				}
				finally
				{
					nextId++;
				}
			}
		}

		/// <summary>
		/// Reuses the live token with that Id; otherwise, or with no Id, creates one with a new Id.
		/// </summary>
		public static ILockToken GetLockToken(int? id = null)
		{
			if (id != null && semaphorePool[id.Value] != null && !semaphorePool[id.Value].IsDisposed)
				return semaphorePool[id.Value];

			return GetNewToken();
		}

		public static Task<IDisposable> LockAsync(ILockToken lockToken, bool throwExceptionIfCannotGetLock = true)
		{
			return LockAsync(lockToken, TimeSpan.FromMilliseconds(DefaultTimeoutMS), throwExceptionIfCannotGetLock);
		}

		public static async Task<IDisposable> LockAsync(ILockToken lockToken, TimeSpan timeout, bool throwExceptionIfCannotGetLock = true)
		{
			var mutex = ((LockToken) lockToken).Mutex;
			// One-count semaphore, so one holder per token at a time; the default overload waits
			// 30 seconds.
			if (!await mutex.WaitAsync(timeout))
			{
				if (throwExceptionIfCannotGetLock)
					throw new DeadLockException($"Could not get lock for token {lockToken.Id} within {timeout.TotalMilliseconds}ms");

				return null;
			}

			return new LockHandle<object>(mutex);
		}

		public static IDisposable Lock<T>(this T lockObject, bool throwExceptionIfCannotGetLock = true) where T : class
		{
			return Lock(lockObject, TimeSpan.FromMilliseconds(DefaultTimeoutMS), throwExceptionIfCannotGetLock);
		}

		/// <summary>
		/// The handle calls Monitor.Exit, so dispose it on the thread that took the lock.
		/// </summary>
		public static IDisposable Lock<T>(this T lockObject, TimeSpan timeout, bool throwExceptionIfCannotGetLock = true) where T : class
		{
			if (!Monitor.TryEnter(lockObject, timeout))
			{
				if (throwExceptionIfCannotGetLock)
					throw new DeadLockException($"Could not get lock for object {lockObject} within time:{timeout}");

				return null;
			}

			return new LockHandle<T>(lockObject);
		}

		private class LockToken : ILockToken
		{
			public LockToken(int id)
			{
				Id = id;
				Mutex = new SemaphoreSlim(1);
			}

			public int Id { get; }
			public bool IsDisposed { get; private set; }
			public SemaphoreSlim Mutex { get; private set; }

			/// <summary>
			/// Only flags the slot as free; GetNewToken later stores a new token there.
			/// </summary>
			public void Dispose()
			{
				if (IsDisposed)
					return;

				IsDisposed = true;
			}
		}

		private class LockHandle<T> : IDisposable where T : class
		{
			private bool isDisposed;
			private T lockObject;
			private SemaphoreSlim semaphoreSlim;

			public LockHandle(SemaphoreSlim sem)
			{
				semaphoreSlim = sem;
			}

			public LockHandle(T lockObj)
			{
				lockObject = lockObj;
			}

			public void Dispose()
			{
				// The flag under lock(this) lets only the first Dispose release, so a double
				// dispose never releases twice.
				lock (this)
				{
					if (isDisposed)
						return;

					isDisposed = true;
				}

				if (semaphoreSlim != null)
				{
					semaphoreSlim.Release();
				}
				else
				{
					Monitor.Exit(lockObject);
				}

				semaphoreSlim = null;
				lockObject = null;
			}
		}
	}
}
