using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Content view that runs Command with CommandParameter when it is tapped anywhere; children
    /// that should not take the tap themselves are marked InputTransparent.
    /// </summary>
    public class TouchableContentView : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TouchableContentView));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TouchableContentView));

        public TouchableContentView()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTapped) });
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// A command that cannot execute is skipped.
        /// </summary>
        protected virtual void OnTapped()
        {
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
