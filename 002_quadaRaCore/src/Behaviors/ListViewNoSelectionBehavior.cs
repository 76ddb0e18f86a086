/*
 * Xamarin.Forms behavior that clears a ListView's selection as soon as an item is selected, so no
 * item stays selected; detaching removes the handler.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Behaviors
{
	public class ListViewNoSelectionBehavior : Behavior<ListView>
	{
		protected override void OnAttachedTo(ListView bindable)
		{
			bindable.ItemSelected += OnItemSelected;

			base.OnAttachedTo(bindable);
		}

		protected override void OnDetachingFrom(ListView bindable)
		{
			bindable.ItemSelected -= OnItemSelected;

			base.OnDetachingFrom(bindable);
		}

		void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			((ListView) sender).SelectedItem = null;
		}

	}
}
