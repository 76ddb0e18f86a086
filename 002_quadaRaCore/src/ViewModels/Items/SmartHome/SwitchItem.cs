/*
 * On/off smart home switch whose payload is the text ON or OFF.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Services.SmartHome;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels.Items.SmartHome
{
    public class SwitchItem : SmartHomeBaseItem<bool>
    {
        public SwitchItem(IComponent component) : base(component, false)
        {
        }

        /// <summary>
        /// Case does not matter, so "on" or "On" gives true, and any other text, such as "1", gives
        /// false.
        /// </summary>
        protected override bool DeserializeValue(byte[] payload) =>
            Encoding.UTF8.GetString(payload).ToUpperInvariant() == "ON";

        protected override byte[] SerializeValue(bool value) => Encoding.UTF8.GetBytes(value ? "ON" : "OFF");
    }
}
