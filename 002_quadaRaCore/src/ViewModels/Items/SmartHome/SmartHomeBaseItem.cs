/*
 * Base for smart home controls that hold one typed value and convert it to and from byte payloads.
 * Setting Value locally forwards real changes to subscribers of GetSerializedValueChanges.
 * SetSerializedValue applies incoming payloads and raises the Value change without forwarding, so
 * a received value is not sent straight back.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Services.SmartHome;
using Xamarin.Forms;

namespace quadaRa.Core.ViewModels.Items.SmartHome
{
    public abstract class SmartHomeBaseItem<T> : MvxNotifyPropertyChanged, ISmartHomeBaseItem
    {
        private string _title;
        private ImageSource _icon;
        private T _value;

        public IComponent Component { get; }

        protected readonly Subject<T> ForwardValueUpdates = new Subject<T>();

        protected SmartHomeBaseItem(IComponent component, T initialValue = default(T))
        {
            Component = component;
            _value = initialValue;
        }

        protected abstract T DeserializeValue(byte[] payload);
        protected abstract byte[] SerializeValue(T value);

        public string Title { get => _title; set => SetProperty(ref _title, value, nameof(Title)); }

        public ImageSource Icon { get => _icon; set => SetProperty(ref _icon, value, nameof(Icon)); }

        public T Value
        {
            get => _value;
            set
            {
                // SetProperty reports whether the value changed, so writing the current value
                // again sends nothing.
                if (SetProperty(ref _value, value))
                {
                    ForwardValueUpdates.OnNext(value);
                }
            }
        }

        public virtual void SetSerializedValue(byte[] data) => SetProperty(ref _value, DeserializeValue(data), nameof(Value));

        /// <summary>
        /// The subject is hot, so updates made before a subscription are not replayed.
        /// </summary>
        public virtual IObservable<byte[]> GetSerializedValueChanges() => ForwardValueUpdates.Select(SerializeValue);
    }
}
