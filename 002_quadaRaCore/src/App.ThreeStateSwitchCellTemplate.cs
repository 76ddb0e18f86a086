/*
 * Builds a SmartHomeThreeStateSwitchCell in code and binds its title, icon, three state flags and
 * three commands to properties of the cell's binding context. LoadDataTemplate gets the
 * enum-to-bool converter through FindResource, which searches parentValues in order and then the
 * running application's resources.
 */
using MvvmCross.Forms.Core;
using quadaRa.Core.Views.Cells.SmartHome;
using Xamarin.Forms;

namespace quadaRa.Core
{
    public partial class App : MvxFormsApplication
    {
        private sealed partial class ThreeStateSwitchCellTemplate
        {
            /// <summary>
            /// Parent objects searched in array order for resources; it must be assigned before
            /// LoadDataTemplate runs, since a foreach over a null array throws.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var cell = new SmartHomeThreeStateSwitchCell();
                // The as cast gives null when the key is not found or the value is not an
                // IValueConverter, and that null is then passed to all three state bindings.
                var enumToBoolConverter = FindResource("EnumToBoolConverter") as IValueConverter;

                cell.SetBinding(SmartHomeThreeStateSwitchCell.TitleProperty, new Binding("Title"));
                cell.SetBinding(SmartHomeThreeStateSwitchCell.IconProperty, new Binding("Icon"));
                // All three flags read the same Value path, and only the converter parameter
                // differs, so the converter decides which of Up, Stop or Down is active.
                cell.SetBinding(SmartHomeThreeStateSwitchCell.UpIsActiveProperty,
                    new Binding("Value", converter: enumToBoolConverter, converterParameter: "Up"));
                cell.SetBinding(SmartHomeThreeStateSwitchCell.StopIsActiveProperty,
                    new Binding("Value", converter: enumToBoolConverter, converterParameter: "Stop"));
                cell.SetBinding(SmartHomeThreeStateSwitchCell.DownIsActiveProperty,
                    new Binding("Value", converter: enumToBoolConverter, converterParameter: "Down"));
                cell.SetBinding(SmartHomeThreeStateSwitchCell.UpCommandProperty, new Binding("UpCommand"));
                cell.SetBinding(SmartHomeThreeStateSwitchCell.StopCommandProperty, new Binding("StopCommand"));
                cell.SetBinding(SmartHomeThreeStateSwitchCell.DownCommandProperty, new Binding("DownCommand"));

                return cell;
            }

            private object FindResource(string key)
            {
                object value;
                // The first parent that holds the key wins, so an earlier dictionary or element
                // hides the same key further along the array.
                foreach (var parent in parentValues)
                {
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                        return value;
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        return value;
                    if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out value))
                        return value;
                }

                // Fallback once no parent matched, reached also for an empty array.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;

                // Callers get null rather than an exception for a missing key.
                return null;
            }
        }
    }
}
