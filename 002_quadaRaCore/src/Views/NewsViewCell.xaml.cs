/*
 * Builds a news row from its XAML, shrinks fonts and the picture column on a narrow screen, and
 * hides the arrow column while IsSelectable is true. Property changes reach OnPropertyChanged,
 * which is where the column width is updated.
 */
using System;
using System.Runtime.CompilerServices;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Row of a news item in the event list, the sibling of EscapedCallViewCell.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsViewCell : ViewCell
    {
        public static readonly BindableProperty IsSelectableProperty =
            BindableProperty.Create(nameof(IsSelectable), typeof(bool), typeof(NewsViewCell), false, BindingMode.TwoWay);

        public bool IsSelectable
        {
            get => (bool)GetValue(IsSelectableProperty);
            set => SetValue(IsSelectableProperty, value);
        }

        public NewsViewCell()
        {
            try
            {
                // Any exception from loading the XAML or resolving the device service is logged at
                // Error level instead of escaping the constructor.
                InitializeComponent();

                // Narrow screens get 12-point title and date text and a 102-wide picture column;
                // otherwise the XAML sizes stay.
                if (Mvx.IoCProvider.Resolve<IDeviceInfoService>().IsNarrowScreen)
                {
                    TitleLabel.FontSize = 12;
                    DateLabel.FontSize = 12;
                    PictureColumn.Width = 102;
                }
            }
            catch (Exception exc)
            {
                Mvx.IoCProvider.Resolve<ILogger>().LogException(exc, logLevel: LogLevel.Error);
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // This runs only when the value actually changes, so until IsSelectable first changes
            // the column keeps its XAML width.
            if (propertyName == nameof(IsSelectable))
            {
                // Selection mode collapses the arrow column, as in EscapedCallViewCell.
                SelectionArrowColumn.Width = IsSelectable ? new GridLength(0) : new GridLength(21);
            }
        }
    }
}
