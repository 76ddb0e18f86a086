/*
 * Commands for MvvmCross that are also Rx observables: executing a command runs its action or task
 * and then pushes the parameter to subscribers. The synchronous pair gates on a parameter-aware
 * predicate; the async pair gates on a parameterless predicate, starts a task with a fresh
 * cancellation token per run and can cancel the latest run. The Unit-typed subclasses adapt
 * parameterless delegates, and the object-typed ICommand overloads map any parameter not of type T
 * to default(T). A null predicate means always executable.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace quadaRa.Core.Common
{
    public class ReactiveCommand : ReactiveCommand<Unit>
    {
        public ReactiveCommand() : this(
            null,
            null)
        {
        }

        /// <summary>
        /// The action is always wrapped, so a null action becomes a no-op; a null canExecute stays
        /// null and so never blocks.
        /// </summary>
        public ReactiveCommand(Action action = null, Func<bool> canExecute = null) : base(
            _ => { action?.Invoke();},
            canExecute != null
                ? (Func<Unit, bool>) (_ => canExecute.Invoke())
                : null)
        {
        }

        public bool CanExecute()
        {
            return CanExecute(Unit.Default);
        }

        public void Execute()
        {
            Execute(Unit.Default);
        }
    }

    public class ReactiveCommand<T> : MvxCommandBase, IObservable<T>, IMvxCommand<T>, IDisposable
    {
        /// <summary>
        /// Created lazily by the first Subscribe; until then Execute skips notification.
        /// </summary>
        private Subject<T> _subject;
        private readonly Func<T, bool> _canExecute;
        private readonly Action<T> _action;
        public ReactiveCommand(Action<T> execute = null, Func<T, bool> canExecute = null)
        {
            _action = execute;
            _canExecute = canExecute;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            _subject ??= new Subject<T>();

            return _subject.Subscribe(observer);
        }

        public virtual bool CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute.Invoke(parameter);
        }

        /// <summary>
        /// Runs the action first, then notifies subscribers with the same parameter; does nothing
        /// if CanExecute is false.
        /// </summary>
        public virtual void Execute(T parameter)
        {
            if (!CanExecute(parameter))
                return;

            _action?.Invoke(parameter);
            _subject?.OnNext(parameter);
        }

        public void Dispose()
        {
            _subject?.Dispose();
        }

        #region ICommand explicit implementation

        /// <summary>
        /// Any parameter not of type T, including null, runs as default(T), e.g. a
        /// ReactiveCommand&lt;int&gt; given "x" executes with 0. The predicate is evaluated again
        /// inside Execute(T).
        /// </summary>
        public virtual void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;

            if (parameter is T)
            {
                Execute((T) parameter);
            }
            else
            {
                Execute(default(T));
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            if (parameter is T)
            {
                return CanExecute((T) parameter);
            }

            return CanExecute(default(T));
        }

        #endregion
    }

    public class ReactiveAsyncCommand : ReactiveAsyncCommand<Unit>, IMvxAsyncCommand
    {
        public ReactiveAsyncCommand() : this(
            _ => Task.CompletedTask,
            null)
        {
        }

        public ReactiveAsyncCommand(Func<Task> taskFunctor) : this(taskFunctor, null)
        {
        }

        public ReactiveAsyncCommand(Func<Task> taskFunctor, Func<bool> canExecute) : this(_ => taskFunctor.Invoke(), canExecute)
        {
        }

        public ReactiveAsyncCommand(Func<CancellationToken, Task> taskFunctor) : this(taskFunctor, null)
        {
        }

        /// <summary>
        /// Adapts a token-aware parameterless task to the base signature, ignoring the Unit
        /// parameter.
        /// </summary>
        public ReactiveAsyncCommand(Func<CancellationToken, Task> taskFunctor, Func<bool> canExecute) : base((_, c) => taskFunctor.Invoke(c), canExecute)
        {
        }

        public bool CanExecute()
        {
            return CanExecute(Unit.Default);
        }

        public void Execute()
        {
            Execute(Unit.Default);
        }

        /// <summary>
        /// The argument is ignored; the command always runs with Unit.Default.
        /// </summary>
        public Task ExecuteAsync(object parameter = null)
        {
            return base.ExecuteAsync(Unit.Default);
        }
    }

    public class ReactiveAsyncCommand<T> : MvxCommandBase, IObservable<T>, IMvxAsyncCommand<T>, IDisposable
    {
        private Subject<T> _subject;
        /// <summary>
        /// Takes no parameter, so CanExecute(T) gives the same answer for every parameter.
        /// </summary>
        private readonly Func<bool> _canExecute;
        // ReSharper disable once PossibleNullReferenceException
        private readonly Func<T, CancellationToken, Task> _task;
        /// <summary>
        /// Holds the token source of the most recent run only; Cancel acts on it.
        /// </summary>
        private CancellationDisposable _cancelDisposable;

        public ReactiveAsyncCommand() : this(
            _ => Task.CompletedTask,
            null)
        {
        }

        public ReactiveAsyncCommand(Func<T, Task> taskFunctor) : this(taskFunctor, null)
        {
        }

        public ReactiveAsyncCommand(Func<T, Task> taskFunctor, Func<bool> canExecute)
        {
            // Wraps a task that ignores cancellation; Cancel still signals the token, but this
            // delegate never sees it.
            _task = (p, _) => taskFunctor.Invoke(p);
            _canExecute = canExecute;
        }

        public ReactiveAsyncCommand(Func<T, CancellationToken, Task> taskFunctor) : this(taskFunctor, null)
        {
        }

        public ReactiveAsyncCommand(Func<T, CancellationToken, Task> taskFunctor, Func<bool> canExecute)
        {
            _task = taskFunctor;
            _canExecute = canExecute;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            _subject ??= new Subject<T>();

            return _subject.Subscribe(observer);
        }

        public virtual bool CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute.Invoke();
        }

        /// <summary>
        /// Starts the task and returns without waiting for it to finish.
        /// </summary>
        public virtual void Execute(T parameter)
        {
            if (!CanExecute(parameter))
                return;

            #pragma warning disable 4014
            ExecuteAsync(parameter).ConfigureAwait(false);
            #pragma warning restore 4014
        }

        public void Dispose()
        {
            _subject?.Dispose();
        }

        #region ICommand explicit implementation

        public virtual void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;

            if (parameter is T)
            {
                Execute((T) parameter);
            }
            else
            {
                Execute(default(T));
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            if (parameter is T)
            {
                return CanExecute((T) parameter);
            }

            return CanExecute(default(T));
        }

        #endregion

        public virtual Task ExecuteAsync(T parameter)
        {
            if (!CanExecute(parameter))
                return Task.CompletedTask;

            // Each run gets a new CancellationDisposable that replaces the field, so an earlier
            // run can no longer be cancelled through Cancel.
            _cancelDisposable = new CancellationDisposable();

            try
            {
                return _task(parameter, _cancelDisposable.Token);
            }
            finally
            {
                // Subscribers are notified once the delegate has returned its task, before that
                // task completes, and also when the delegate throws.
                _subject?.OnNext(parameter);
            }
        }

        public void Cancel()
        {
            // Disposing the CancellationDisposable cancels its token; clearing the field makes a
            // second Cancel a no-op.
            _cancelDisposable?.Dispose();
            _cancelDisposable = null;
        }
    }
}
