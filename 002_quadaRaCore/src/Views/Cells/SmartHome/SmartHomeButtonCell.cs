/*
 * A cell with no control of its own. A tap anywhere on the row runs the command bound to
 * TapCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.Views.Cells.SmartHome
{
    /// <summary>
    /// Push-button component: tapping the row runs TapCommand.
    /// </summary>
    public class SmartHomeButtonCell : SmartHomeBaseCell
    {
        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SmartHomeButtonCell));

        public SmartHomeButtonCell() : base(null)
        {
            var tap = new TapGestureRecognizer();
            // The binding source is the cell, so the command comes from the TapCommand the
            // template sets.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TapCommand), source: this));
            // View was already assigned by the base constructor, which runs before this body.
            View.GestureRecognizers.Add(tap);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }
    }
}
