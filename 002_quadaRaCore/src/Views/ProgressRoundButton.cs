using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Round button that confirms only after ButtonIntervalInSeconds: a tap starts the interval and
    /// the button stays pressed (dimmed) while it runs. When it runs out, true is reported; a second
    /// tap within it cancels and reports false. Each result goes to OnTapCommand and TapCommand.
    /// </summary>
    public class ProgressRoundButton : RoundButton
    {
        public static readonly BindableProperty ButtonIntervalInSecondsProperty =
            BindableProperty.Create(nameof(ButtonIntervalInSeconds), typeof(double), typeof(ProgressRoundButton), 1.0);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(ProgressRoundButton));

        private readonly Subject<bool> _onTap = new Subject<bool>();
        private CancellationTokenSource _pressed;

        public double ButtonIntervalInSeconds
        {
            get => (double)GetValue(ButtonIntervalInSecondsProperty);
            set => SetValue(ButtonIntervalInSecondsProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        /// <summary>
        /// True when the interval ran out, false when it was cancelled.
        /// </summary>
        public IObservable<bool> OnTapCommand => _onTap;

        protected override async void OnTapped()
        {
            if (_pressed != null)
            {
                _pressed.Cancel();
                return;
            }

            using (_pressed = new CancellationTokenSource())
            {
                Opacity = 0.5;
                var completed = await Task.Delay(TimeSpan.FromSeconds(ButtonIntervalInSeconds), _pressed.Token)
                    .ContinueWith(delay => !delay.IsCanceled);
                Opacity = 1;
                _pressed = null;

                _onTap.OnNext(completed);
                if (TapCommand?.CanExecute(completed) == true)
                {
                    TapCommand.Execute(completed);
                }
            }
        }
    }
}
