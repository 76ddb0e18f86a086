/*
 * Writable reactive value, observable and bindable, redeclaring Value with a setter.
 */
using System;
using System.ComponentModel;

namespace quadaRa.Core.Common
{
    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IObservable<T>, INotifyPropertyChanged
    {
        new T Value { get; set; }
    }
}
