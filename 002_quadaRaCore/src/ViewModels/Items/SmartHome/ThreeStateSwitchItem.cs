/*
 * Three-state smart home control whose Up, Stop and Down commands set Value, so the base item
 * forwards the new state. Payloads carry the state names in upper case.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Services.SmartHome;
using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.ViewModels.Items.SmartHome
{
    public class ThreeStateSwitchItem : SmartHomeBaseItem<ThreeStateSwitchItemState>
    {
        /// <summary>
        /// Value forwards only changes, so pressing Up twice in a row sends one UP payload.
        /// </summary>
        public ICommand UpCommand => new Command(() => Value = ThreeStateSwitchItemState.Up);
        public ICommand StopCommand => new Command(() => Value = ThreeStateSwitchItemState.Stop);
        public ICommand DownCommand => new Command(() => Value = ThreeStateSwitchItemState.Down);

        public ThreeStateSwitchItem(IComponent component) : base(component, ThreeStateSwitchItemState.None)
        {
        }

        protected override ThreeStateSwitchItemState DeserializeValue(byte[] payload)
        {
            var val = Encoding.UTF8.GetString(payload).ToUpper();
            switch (val)
            {
                case "DOWN":
                    return ThreeStateSwitchItemState.Down;
                case "UP":
                    return ThreeStateSwitchItemState.Up;
                case "STOP":
                    return ThreeStateSwitchItemState.Stop;
                default:
                    // Unknown text, including an empty payload, maps to None.
                    return ThreeStateSwitchItemState.None;
            }

        }

        /// <summary>
        /// The enum name is upper-cased, so Stop becomes STOP and the initial None becomes NONE,
        /// which DeserializeValue also reads back as None.
        /// </summary>
        protected override byte[] SerializeValue(ThreeStateSwitchItemState value) =>
            Encoding.UTF8.GetBytes(Enum.GetName(typeof(ThreeStateSwitchItemState), value).ToUpper());
    }
}
