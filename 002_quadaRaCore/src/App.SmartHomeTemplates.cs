/*
 * Builds Xamarin.Forms views in code for a smart home screen, where each LoadDataTemplate call
 * creates a new view and binds its properties by path to whatever binding context it later
 * receives. The tab factory makes a TabViewItem and takes its control template, inactive text
 * color and language converter from application resources by key. Each of the four cell factories
 * makes one kind of smart home cell and binds Title, Icon and either Value or TapCommand.
 */
using MvvmCross.Forms.Core;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using quadaRa.Core.Views.Cells.SmartHome;

namespace quadaRa.Core {
    public partial class App : MvxFormsApplication {
        private sealed partial class SmartHomeTabDataTemplate {
            internal object LoadDataTemplate() {
                // Resources are read on each call, so the keys used below must already be in the
                // current application's resources; otherwise the lookup or its cast fails.
                var resources = Application.Current.Resources;
                var tabItem = new TabViewItem();
                tabItem.ControlTemplate = (ControlTemplate)resources["TabItemTemplate"];
                // Selection state is two-way tied to IsTabSelected on the context, so the context
                // decides which tab shows as active.
                tabItem.SetBinding(TabViewItem.IsSelectedProperty, new Binding("IsTabSelected"));
                tabItem.TextColor = (Color)resources["TextInactiveColor"];
                // Selected text and icon differ from the inactive ones set just before, so the tab
                // looks different only while IsSelected is true.
                tabItem.SetValue(TabViewItem.TextColorSelectedProperty, Color.Black);
                tabItem.SetValue(VisualElement.BackgroundColorProperty, Color.White);
                tabItem.SetValue(TabViewItem.IconProperty, ImageSource.FromFile("ic_smartHome_inactive.png"));
                tabItem.SetValue(TabViewItem.IconSelectedProperty, ImageSource.FromFile("ic_smartHome.png"));
                // The "." path hands the whole context to the Lang converter with "SmartHome" as
                // parameter, so the label is the converter's output, not a property.
                tabItem.SetBinding(TabViewItem.TextProperty, new Binding(".", converter: (IValueConverter)resources["Lang"], converterParameter: "SmartHome"));
                tabItem.SetBinding(TabViewItem.BadgeTextProperty, new Binding("BadgeText"));
                return tabItem;
            }
        }

        private sealed class SwitchCellDataTemplate {
            internal object[] parentValues;
            internal App root;

            internal object LoadDataTemplate() {
                var cell = new SmartHomeSwitchCell();
                cell.SetBinding(SmartHomeSwitchCell.TitleProperty, new Binding("Title"));
                cell.SetBinding(SmartHomeSwitchCell.IconProperty, new Binding("Icon"));
                // Each cell binds the same Value path to a different property (IsActive here,
                // SliderValue and Status below), so what Value must hold depends on the cell type.
                cell.SetBinding(SmartHomeSwitchCell.IsActiveProperty, new Binding("Value"));
                return cell;
            }
        }

        private sealed class SliderCellDataTemplate {
            internal object[] parentValues;
            internal App root;

            internal object LoadDataTemplate() {
                var cell = new SmartHomeSliderCell();
                cell.SetBinding(SmartHomeSliderCell.TitleProperty, new Binding("Title"));
                cell.SetBinding(SmartHomeSliderCell.IconProperty, new Binding("Icon"));
                cell.SetBinding(SmartHomeSliderCell.SliderValueProperty, new Binding("Value"));
                return cell;
            }
        }

        private sealed class StatusCellDataTemplate {
            internal object[] parentValues;
            internal App root;

            internal object LoadDataTemplate() {
                var cell = new SmartHomeStatusCell();
                cell.SetBinding(SmartHomeStatusCell.TitleProperty, new Binding("Title"));
                cell.SetBinding(SmartHomeStatusCell.IconProperty, new Binding("Icon"));
                cell.SetBinding(SmartHomeStatusCell.StatusProperty, new Binding("Value"));
                return cell;
            }
        }

        private sealed class ButtonCellDataTemplate {
            internal object[] parentValues;
            internal App root;

            internal object LoadDataTemplate() {
                var cell = new SmartHomeButtonCell();
                cell.SetBinding(SmartHomeButtonCell.TitleProperty, new Binding("Title"));
                cell.SetBinding(SmartHomeButtonCell.IconProperty, new Binding("Icon"));
                // Unlike the other cells, this one binds TapCommand from the context and no Value.
                cell.SetBinding(SmartHomeButtonCell.TapCommandProperty, new Binding("TapCommand"));
                return cell;
            }
        }

        private sealed partial class SmartHomeCellDataTemplate {
            internal object[] parentValues;
            internal App root;
        }
    }
}
