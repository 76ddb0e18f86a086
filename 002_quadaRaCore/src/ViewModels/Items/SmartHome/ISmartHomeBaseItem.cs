using System;
using quadaRa.Core.Services.SmartHome;
using Xamarin.Forms;

namespace quadaRa.Core.ViewModels.Items.SmartHome
{
    /// <summary>
    /// One smart-home component in the list: its value arrives and leaves as MQTT payloads.
    /// </summary>
    public interface ISmartHomeBaseItem
    {
        string Title { get; set; }
        ImageSource Icon { get; set; }
        IComponent Component { get; }
        void SetSerializedValue(byte[] data);
        IObservable<byte[]> GetSerializedValueChanges();
    }

    /// <summary>
    /// The states of a shutter control; None is the state before any payload arrived.
    /// </summary>
    public enum ThreeStateSwitchItemState
    {
        None,
        Up,
        Stop,
        Down
    }
}
