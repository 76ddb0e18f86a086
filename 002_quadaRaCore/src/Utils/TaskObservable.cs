/*
 * A lazily started observable that yields a single result. The first Subscribe runs the supplied
 * action once on the task-pool scheduler and hands it a result handler. Complete or Fail then
 * records one outcome and delivers it to every current observer, and later subscribers get the
 * stored outcome at once. State changes happen under _gate, while observer callbacks run outside
 * it on a copy of the observer list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MvvmCross;
using quadaRa.Core.Common;
using IDisposer = quadaRa.Core.Utils.IDisposer;

namespace quadaRa.Core.Utils
{
  /// <summary>
  /// Unit variant for actions that only signal completion.
  /// </summary>
  public class TaskObservable : TaskObservable<Unit>
  {
    public TaskObservable() { }

    public TaskObservable(Action<IResultHandler<Unit>> task) : base(task) { }
  }

  public class TaskObservable<T> : IObservable<T>, IDisposer
  {
    public int ObserverCount
    {
      get
      {
        using (Locker.Lock(_gate, true))
        {
          return _observers.Count;
        }
      }
    }

    public bool HasObservers => ObserverCount > 0;

    public bool IsDisposed => _isDisposed;

    private readonly object _gate = new();
    private readonly CompositeDisposable _disposables = new();

    private readonly
    List<IObserver<T>>                   _observers = new();
    /// <summary>
    /// _started makes the action run at most once; _terminated makes the first Complete or Fail
    /// win.
    /// </summary>
    private          bool                _started, _terminated, _successful;
    private          T                   _result;
    private          Exception           _error;
    private readonly Action<IResultHandler<T>> _todo;

    private volatile bool _isDisposed;

    public TaskObservable() : this(null) { }

    public TaskObservable(Action<IResultHandler<T>> task)
    {
      _todo = task;
    }

    public interface IResultHandler<U> : IDisposer
    {
      bool IsDisposed { get; }
      bool Complete(U v);
      bool Fail(Exception e);
    }

    /// <summary>
    /// One handler is created per subscription and returned from Subscribe, but only the first
    /// subscriber's handler is passed to the action. The action uses it to finish the task and to
    /// register resources.
    /// </summary>
    private class ResultHandler<U> : IResultHandler<U>
    {
      public ResultHandler(TaskObservable<U> subject)
      {
        _subject = subject;
      }

      private readonly object _gate = new();
      private readonly CompositeDisposable _disposables
        = new();

      private readonly         TaskObservable<U> _subject;
      public                   IDisposable       DisposeLast;
      public bool               IsDisposed => _disposables.IsDisposed;

      /// <summary>
      /// Disposes registered resources, then DisposeLast, which unsubscribes the observer.
      /// DisposeLast is cleared so a second call does not run it again.
      /// </summary>
      public void Dispose()
      {
        using (Locker.Lock(_gate, true))
        {
          _disposables.Dispose();
          DisposeLast?.Dispose();
          DisposeLast = null;
        }
      }

      public void DisposeMeToo(IDisposable disposable)
      {
        _disposables.Add(disposable);
      }

      public bool Fail(Exception e)
      {
        return _subject.Fail(e);
      }

      public bool Complete(U v)
      {
        return _subject.Complete(v);
      }
    }

    public bool IsTerminated => _terminated;

    public bool IsComplete => _terminated && _successful;

    public bool IsFail => _terminated && !_successful;

    /// <summary>
    /// Returns false when disposed or already terminated, so only the first outcome is ever
    /// delivered.
    /// </summary>
    public bool Complete(T result)
    {
      List<IObserver<T>> ol;
      using (Locker.Lock(_gate, true))
      {
        if (IsDisposed) return false;
        if (_terminated) return false;
        _result     = result;
        _successful = true;
        _terminated = true;
        ol          = _observers.ToList();
        _observers.Clear();
      }

      // Callbacks run after the lock is released. An exception from OnNext or OnCompleted is
      // passed to that observer's OnError.
      foreach (var o in ol)
        try
        {
          o.OnNext(_result);
          o.OnCompleted();
        }
        catch (Exception e)
        {
          o.OnError(e);
        }

      return true;
    }

    public bool Fail(Exception err)
    {
      // A null error is refused and leaves the observable unterminated. This is also why a null
      // _error marks success later.
      if (err == null) return false;
      List<IObserver<T>> ol;
      using (Locker.Lock(_gate, true))
      {
        if (IsDisposed) return false;
        if (_terminated) return false;
        _error      = err;
        _successful = false;
        _terminated = true;
        ol          = _observers.ToList();
        _observers.Clear();
      }

      foreach (var o in ol)
        o.OnError(_error);
      return true;
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
      var                immediateComplete = false;
      var                immediateFail     = false;
      Action todoToBeDone          = null;
      try
      {
        using (Locker.Lock(_gate, true))
        {
          // A late subscriber gets the recorded outcome, delivered in the finally block after the
          // lock is released.
          if (_terminated)
          {
            if (_error == null)
              immediateComplete = true;
            else
              immediateFail = true;
            return Disposable.Empty;
          }

          var handler = new ResultHandler<T>(this);
          // Unsubscribing removes the observer under the lock and drops the handler from the
          // shared _disposables.
          handler.DisposeLast = Disposable.Create(() =>
          {
            using (Locker.Lock(_gate, true))
            {
              _observers.Remove(observer);
            }
            _disposables.Remove(handler);
          });

          _observers.Add(observer);
          _disposables.Add(handler);
          // Only the first subscriber starts the action. An exception the action throws
          // synchronously becomes a Fail.
          if (!_started)
          {
            _started = true;
            if (_todo != null)
              todoToBeDone = () =>
              {
                try
                {
                  _todo(handler);
                }
                catch (Exception e)
                {
                  Fail(e);
                }
              };
          }

          return handler;
        }
      }
      finally
      {
        // Scheduling happens in finally, after the lock is released, so the action never starts
        // while _gate is held.
        if (todoToBeDone != null)
          Observable.Start(todoToBeDone,
              Mvx.IoCProvider.Resolve<IKnowAllSchedulers>()
                .TaskPoolScheduler)
            .FireAndForget();

        if (immediateComplete)
        {
          try
          {
            observer.OnNext(_result);
            observer.OnCompleted();
          }
          catch (Exception e)
          {
            observer.OnError(e);
          }
        }

        if (immediateFail)
          observer.OnError(_error);
      }
    }

    public void DisposeMeToo(IDisposable disposable)
    {
      _disposables.Add(disposable);
    }

    /// <summary>
    /// Only the first call proceeds. Disposing _disposables disposes every subscription handler
    /// still in it and anything added through DisposeMeToo. Observers are dropped without
    /// OnCompleted or OnError.
    /// </summary>
    public void Dispose()
    {
      using (Locker.Lock(_gate, true))
      {
        if (_isDisposed) return;
        _isDisposed = true;
      }

      _disposables.Dispose();
      _observers.Clear();
    }
  }

  public static class TaskObservableExtensions
  {
    /// <summary>
    /// Finishes a signal-only task with Unit.Default.
    /// </summary>
    public static bool Complete(
      this TaskObservable<Unit> taskObservable)
    {
      return taskObservable.Complete(Unit.Default);
    }

    public static bool Complete(
      this TaskObservable<Unit>.IResultHandler<Unit>
        resultHandler)
    {
      return resultHandler.Complete(Unit.Default);
    }
  }
}
