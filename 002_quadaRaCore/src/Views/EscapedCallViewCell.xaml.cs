/*
 * A Xamarin.Forms list cell that shows an escaped-call item and adjusts its grid columns to match.
 * The unseen-call column collapses when the bound item's State is Seen and returns to its XAML
 * width otherwise. The selection-arrow column follows IsSelectable. On narrow screens, smaller
 * fonts and a narrower preview column are applied. OnBindingContextChanged moves the
 * PropertyChanged subscription to each new item, and both the ViewModel setter and State changes
 * call SetUnseenCallColumnWidth.
 */
using System;
using System.Runtime.CompilerServices;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.ViewModels.Items;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using EscapedCallState = IPClient.Interfaces.EscapedCallState;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EscapedCallViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to false and binds two-way; each change reaches OnPropertyChanged, which
        /// resizes the arrow column.
        /// </summary>
        public static readonly BindableProperty IsSelectableProperty =
            BindableProperty.Create(nameof(IsSelectable), typeof(bool), typeof(EscapedCallViewCell), false, BindingMode.TwoWay);

        private EscapedCallItem _viewModel;
        /// <summary>
        /// The XAML width of the unseen-call column, restored for items that are not Seen; stays 0
        /// if InitializeComponent throws first.
        /// </summary>
        private readonly double _stateWidth;

        private EscapedCallItem ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                SetUnseenCallColumnWidth();
            }
        }

        public bool IsSelectable
        {
            get => (bool)GetValue(IsSelectableProperty);
            set => SetValue(IsSelectableProperty, value);
        }

        public EscapedCallViewCell()
        {
            try
            {
                InitializeComponent();
                // Read before any resizing, because SetUnseenCallColumnWidth later overwrites this
                // width with 0 for Seen items.
                _stateWidth = UnseenCallColumn.Width.Value;

                if (Mvx.IoCProvider.Resolve<IDeviceInfoService>().IsNarrowScreen)
                {
                    Label1.FontSize = 12;
                    Label2.FontSize = 12;
                    Label3.FontSize = 12;
                    Label4.FontSize = 12;

                    PreviewImageColumn.Width = 102;
                }
            }
            catch(Exception exc)
            {
                // The exception is logged and not rethrown, so the cell can remain partly set up.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(exc, logLevel: LogLevel.Error);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unsubscribing from the previous item keeps a reused cell from reacting to an item it
            // no longer shows.
            if(ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnViewModelSet;
            }

            ViewModel = BindingContext as EscapedCallItem;
            if(ViewModel != null)
            {
                ViewModel.PropertyChanged += OnViewModelSet;
            }
        }

        private void OnViewModelSet(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(ViewModel.State))
            {
                SetUnseenCallColumnWidth();
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == nameof(IsSelectable))
            {
                // A selectable cell gets a zero-width arrow column; a non-selectable one gets 21.
                SelectionArrowColumn.Width = IsSelectable ? new GridLength(0) : new GridLength(21);
            }
        }

        private void SetUnseenCallColumnWidth()
        {
            if(ViewModel == null)
            {
                return;
            }

            // Seen collapses the column to 0; any other state restores the captured width.
            if(ViewModel.State == EscapedCallState.Seen)
            {
                UnseenCallColumn.Width = new GridLength(0);
            }
            else
            {
                UnseenCallColumn.Width = new GridLength(_stateWidth);
            }
        }
    }
}
