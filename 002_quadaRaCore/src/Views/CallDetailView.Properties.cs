/*
 * Registers a bindable boolean on the partial view class so the flag can be set through
 * Xamarin.Forms data binding.
 */
using quadaRa.Core.Utils;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    public partial class CallDetailView : ContentView, IDisposer
    {
        /// <summary>
        /// Defaults to false; OneWay means changes on the binding source reach the view, but
        /// changes on the view never flow back.
        /// </summary>
        public static readonly BindableProperty CanFullscreenProperty = BindableProperty.Create(
            propertyName: nameof(CanFullscreen),
            returnType: typeof(bool),
            declaringType: typeof(RoundButton),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);
    }
}
