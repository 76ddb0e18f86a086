using System;
using System.Globalization;
using System.Reactive.Linq;
using System.Text;
using quadaRa.Core.Services.SmartHome;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels.Items.SmartHome
{
    public class SliderItem : SmartHomeBaseItem<double>
    {
        public SliderItem(IComponent component) : base(component)
        {

        }

        /// <summary>
        /// Wire values are percent; "50" becomes 0.5, and 0.5 is sent as "50". Non-numeric payloads
        /// throw FormatException.
        /// </summary>
        protected override double DeserializeValue(byte[] payload) => double.Parse(Encoding.UTF8.GetString(payload), CultureInfo.InvariantCulture)/100;

        protected override byte[] SerializeValue(double value) => Encoding.UTF8.GetBytes((value * 100).ToString(CultureInfo.InvariantCulture));

        // Throttle all outgoing changes to not overflood the MQTT broker with all those little changes while the user is choosing his desired value
        public override IObservable<byte[]> GetSerializedValueChanges() =>
            base.GetSerializedValueChanges().Throttle(TimeSpan.FromSeconds(1), Utils.Schedulers.TaskPool);
    }
}
