using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Content view that runs Command when it is tapped anywhere; children that should not take
    /// the tap themselves are marked InputTransparent.
    /// </summary>
    public class TouchableContentView : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TouchableContentView));

        public TouchableContentView()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnTapped();
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// A command that cannot execute is skipped.
        /// </summary>
        protected virtual void OnTapped()
        {
            if (Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
        }
    }
}
