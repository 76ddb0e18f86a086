/*
 * Holds a value that can be watched both as an Rx observable and through property-change events.
 * Setting Value stores it, pushes it to a subject that is created on first subscription, raises
 * this object's PropertyChanged, and asks an optional MvvmCross parent to raise the same property
 * name. Each new subscriber is sent the current value right after attaching, except the first one
 * when the initial value was skipped. A command type adds a label and an icon to a reactive
 * command.
 */
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;
using System.Reactive.Subjects;
using System.Windows.Input;

namespace quadaRa.Core.Common
{
    public interface IExtraCommandUi : ICommand
    { 
      string Label { get; set; }

      string Icon { get; set; } 

    }

    public class ReactiveProperty<T> : IReactiveProperty<T>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        Subject<T> _subject;
        T _val;
        bool _isDisposed;

        readonly string _name;
        bool _skipNextOnNext;
        readonly IMvxNotifyPropertyChanged _parent;

        public ReactiveProperty() : this(null, null, default, true) { }

        public ReactiveProperty(T initialValue = default, bool skipInitialValue = false)
            : this(null, null, initialValue, skipInitialValue)
        { }

        public ReactiveProperty(IMvxNotifyPropertyChanged viewModel, string propertyName, T initialValue = default, bool skipInitialValue = false)
        {
            _parent = viewModel;
            _name = propertyName;
            // This flag is consumed by the first Subscribe call only, and later subscribers always
            // receive the current value.
            _skipNextOnNext = skipInitialValue;
            if (!skipInitialValue) SetAndNotify(initialValue);
            else _val = initialValue;
        }

        public void SetAndNotify(T val)
        {
            _val = val;
            // Before any subscription the subject is null, so such values reach observers only
            // through the replay in Subscribe.
            if (_subject != null && !_isDisposed) _subject.OnNext(val);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_name));
            _parent?.RaisePropertyChanged(_name);
        }

        public T Value
        {
            get => _val;
            set => SetAndNotify(value);
        }

        public Type ValueType => typeof(T);

        public IDisposable Subscribe(IObserver<T> observer)
        {
            _subject = _subject??new Subject<T>();

            try
            {
                return _subject.Subscribe(observer);
            }
            finally
            {
                // For example, with initial value 5 and skipInitialValue true, the first
                // subscriber gets nothing until the next set, while a second subscriber gets 5 at
                // once.
                if (_skipNextOnNext) _skipNextOnNext=false; else observer.OnNext(Value);
            }


        }

        public void Dispose()
        {
            // If nothing ever subscribed, this returns without marking the object disposed. After
            // disposal, setting a value still updates it and raises property changes, but
            // observers are no longer notified.
            if (_isDisposed || _subject == null) return;
            _subject.OnCompleted();
            _subject.Dispose();
            _isDisposed = true;
        }

        public override string ToString() => Value?.ToString();

        /// <summary>
        /// The conversion reads p.Value, so converting a null reference throws a
        /// NullReferenceException.
        /// </summary>
        public static implicit operator T(ReactiveProperty<T> p) => p.Value;
    }

    public class ReactiveUiCommand : ReactiveCommand,IExtraCommandUi
    {
        public ReactiveUiCommand(Action execute) : base(execute, null)
        {
        }

        public string Label { get ; set ; }
        public string Icon { get ; set;  }
    }

}
