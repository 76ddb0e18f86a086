/*
 * Turns a bound command into its CanExecute result for one-way bindings, returning false for
 * anything that is not a command.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using MvvmCross.Commands;

namespace quadaRa.Core.Converter
{
    public class CommandCanExecuteAsBoolConverter : OneWayConverter
    {
        #region Methods

        public override object Convert(object value, Type t, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                // IMvxCommand is tested first because it also matches ICommand; only plain
                // ICommands receive the converter parameter.
                case IMvxCommand command:
                    return command.CanExecute();
                case ICommand command:
                    return command.CanExecute(parameter);
                default:
                    return false;
            }
        }

        #endregion
    }
}
