/*
 * Smart home button with no value of its own. Each tap sends an empty payload through the base
 * item's update stream and shows a toast that names the component.
 */
using System;
using System.Reactive;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Localization;
using quadaRa.Core.Services.SmartHome;
using quadaRa.Core.Utils;
using quadaRa.Resources.Localization;
using Xamarin.Forms;

namespace quadaRa.Core.ViewModels.Items.SmartHome
{
    public class ButtonItem : SmartHomeBaseItem<Unit>
    {
        private readonly string _componentName;
        private readonly IUserDialogs _userDialogs;
        private readonly IMvxTextProvider _textProvider;

        public ButtonItem(IComponent component, IUserDialogs userDialogs) : base(component, Unit.Default)
        {
            _userDialogs = userDialogs;
            _textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>();
            // The label is read once here, so the toast keeps the name the component had at
            // construction.
            _componentName = component.Label;
        }

        public ICommand TapCommand => new Command(() =>
        {
            // The value is pushed straight onto the subject, because setting Value to Unit.Default
            // again would count as no change and send nothing.
            ForwardValueUpdates.OnNext(Unit.Default);
            _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(_textProvider.Translate(LocalizableStrings.SmartHomeButtonToastText, _componentName)));
        });

        protected override Unit DeserializeValue(byte[] payload) => Unit.Default;

        protected override byte[] SerializeValue(Unit value) => Array.Empty<byte>();
    }
}
