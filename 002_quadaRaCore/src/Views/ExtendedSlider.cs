/*
 * Slider that carries extra bindable settings for touch release: a command and parameter for
 * releasing the thumb, a separate command for releasing at the maximum, and an auto-reset switch
 * with a duration. No code in this class reads or runs them, so their effect depends on whatever
 * consumes these properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class ExtendedSlider : Slider
    {
        /// <summary>
        /// Both commands and the parameter default to null, so nothing is bound until they are set.
        /// </summary>
        public static readonly BindableProperty TouchUpCommandProperty = BindableProperty.Create(nameof(TouchUpCommandProperty), typeof(System.Windows.Input.ICommand), typeof(ExtendedSlider), null);

        public System.Windows.Input.ICommand TouchUpCommand { get => (System.Windows.Input.ICommand)GetValue(TouchUpCommandProperty); set => SetValue(TouchUpCommandProperty, value); }

        public static readonly BindableProperty TouchUpCommandParameterProperty = BindableProperty.Create(nameof(TouchUpCommandParameterProperty), typeof(object), typeof(ExtendedSlider), null);

        public object TouchUpCommandParameter { get => GetValue(TouchUpCommandParameterProperty); set => SetValue(TouchUpCommandParameterProperty, value); }

        public static readonly BindableProperty TouchUpOnMaximumCommandProperty = BindableProperty.Create(nameof(TouchUpOnMaximumCommandProperty), typeof(System.Windows.Input.ICommand), typeof(ExtendedSlider), null);

        public System.Windows.Input.ICommand TouchUpOnMaximumCommand { get => (System.Windows.Input.ICommand)GetValue(TouchUpOnMaximumCommandProperty); set => SetValue(TouchUpOnMaximumCommandProperty, value); }

        /// <summary>
        /// Auto-reset is off by default. AutoResetDuration defaults to 250, in a unit this class
        /// does not fix.
        /// </summary>
        public static readonly BindableProperty AllowAutoResetProperty = BindableProperty.Create(nameof(AllowAutoResetProperty), typeof(bool), typeof(ExtendedSlider), false);

        public bool AllowAutoReset { get => (bool)GetValue(AllowAutoResetProperty); set => SetValue(AllowAutoResetProperty, value); }

        public static readonly BindableProperty AutoResetDurationProperty = BindableProperty.Create(nameof(AutoResetDurationProperty), typeof(int), typeof(ExtendedSlider), 250);

        public int AutoResetDuration { get => (int)GetValue(AutoResetDurationProperty); set => SetValue(AutoResetDurationProperty, value); }

        /// <summary>
        /// The constructor only runs Slider's setup.
        /// </summary>
        public ExtendedSlider() :base()
        {
        }
    }
}
