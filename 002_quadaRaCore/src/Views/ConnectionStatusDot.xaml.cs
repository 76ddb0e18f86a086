/*
 * Shows an account status as a colored dot: the view exposes a bindable nullable status, and the
 * converter turns a status value into a brush.
 */
using System;
using quadaRa.Core.Converter;
using quadaRa.Core.Services.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConnectionStatusDot : ContentView {
		/// <summary>
		/// Registered without a default value, so Status reads null until it is bound or set.
		/// </summary>
		public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status),
			typeof(AccountStatus?), typeof(ConnectionStatusDot));

		public ConnectionStatusDot() {
			InitializeComponent();
		}

		public AccountStatus? Status {
			get => (AccountStatus?) GetValue(StatusProperty);
			set => SetValue(StatusProperty, value);
		}
	}


	public class AccountStatusConverter : OneWayConverter {
		public override object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			// Exact matches come first, so a combined value such as Online together with
			// ApiOffline misses them and reaches the flag checks.
			switch (value) {
				case AccountStatus status when status == AccountStatus.Online:
					return new SolidColorBrush(Color.FromRgb(76, 217, 100));
				case AccountStatus status when status == AccountStatus.Inactive:
					return new SolidColorBrush(Color.FromRgb(126, 164, 191));
				default:
					if (value is AccountStatus newStatus) {
						// ApiOffline takes precedence over the SIP and PaketBox flags when several
						// are set.
						if (newStatus.HasFlag(AccountStatus.ApiOffline))
							return new SolidColorBrush(Color.FromRgb(255, 45, 85));
						if (newStatus.HasFlag(AccountStatus.SipOffline) ||
						    newStatus.HasFlag(AccountStatus.PaketBoxOffline))
							return new SolidColorBrush(Color.FromRgb(249, 214, 46));
					}

					// Null, non-status values and statuses matching no case end here.
					return new SolidColorBrush(Color.Magenta);
			}
		}
	}
}
