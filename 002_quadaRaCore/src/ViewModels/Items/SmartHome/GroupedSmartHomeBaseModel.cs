/*
 * A named group of smart home items that a list can show as one section; its EditCommand only
 * writes the group name to the console.
 */
using System;
using System.Collections.ObjectModel;

using quadaRa.Core.Common;

namespace quadaRa.Core.ViewModels.Items.SmartHome
{
    public class GroupedSmartHomeBaseModel : ObservableCollection<ISmartHomeBaseItem>
    {
        public string Name { get; set; }

        public ReactiveCommand EditCommand { get; }
        public GroupedSmartHomeBaseModel() : base()
        {
            EditCommand = new ReactiveCommand(async () =>
            {
                Console.WriteLine(Name);
            });
        }

    }
}
