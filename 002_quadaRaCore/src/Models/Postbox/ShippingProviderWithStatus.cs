/*
 * Wraps a shipping provider as an item view model that carries a reactive selection flag, so a
 * list can show which providers are chosen.
 */
using System;
using System.ComponentModel;
using quadaRa.Core.Common;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.Items;

namespace quadaRa.Core.Models.Postbox
{
	public class ShippingProviderWithStatus : BaseItemViewModel<ShippingProvider>, INotifyPropertyChanged
	{
		public ShippingProvider ShippingProvider
		{
			get { return Item; }
		}

		public ReactiveProperty<bool> IsSelected { get; }

		public ShippingProviderWithStatus(ShippingProvider item, bool isSelected) : base (item)
        {
			IsSelected = new ReactiveProperty<bool>(this, nameof(IsSelected), isSelected);
            // Any change of the selection flag announces a change of every property, so bindings
            // on this item read their values again.
            IsSelected.Subscribe(_ =>
            {
                RaiseAllPropertiesChanged();
            }).DependsOn(this);
        }
	}
}
