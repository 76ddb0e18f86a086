/*
 * Read-only reactive value exposing its current value, its type and change notifications.
 */
using System;
using System.ComponentModel;

namespace quadaRa.Core.Common
{
    public interface IReadOnlyReactiveProperty<out T> : IObservable<T>, INotifyPropertyChanged
    {
        T Value { get; }
        Type ValueType { get; }
    }
}
