// Stand-in for MvvmCross.Commands: the command interfaces, MvxCommandBase (base of 002's
// Common/ReactiveCommand.cs), MvxCommand, MvxCommand<T> and MvxAsyncCommand. Written from the calls in
// 002_quadaRaCore.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
        void Cancel();
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
        void Cancel();
    }

    /// <summary>Carries CanExecuteChanged; RaiseCanExecuteChanged raises it on the calling thread.</summary>
    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();

        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
                _execute?.Invoke();
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public bool CanExecute(object parameter) => CanExecute(parameter is T typed ? typed : default);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute?.Invoke(parameter);
        }

        public void Execute(object parameter) => Execute(parameter is T typed ? typed : default);
    }

    /// <summary>Runs the task; Execute does not wait for it, ExecuteAsync does.</summary>
    public class MvxAsyncCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();

        public bool CanExecute(object parameter) => CanExecute();

        public void Execute() => ExecuteAsync();

        public void Execute(object parameter) => ExecuteAsync(parameter);

        /// <summary>
        /// In MvvmCross the async command by default reports CanExecute false while its task is
        /// still running and offers Cancel and IsRunning; this stub keeps no running state and has
        /// neither, so a second call starts the task again at once.
        /// </summary>
        public Task ExecuteAsync(object parameter = null)
        {
            return CanExecute() ? _execute() : Task.CompletedTask;
        }
    }
}
