/*
 * Wraps string key-value pairs in MvxBundle objects, either from a whole dictionary or from one
 * key turned into a one-entry dictionary.
 */
using System.Collections.Generic;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using quadaRa.Core.Pages;
using Xamarin.Forms;

namespace quadaRa.Core.Pages
{
	public static class PresenterExtensions
	{
		public static MvxBundle CreateBundle(this string key, string value = null)
		{
			// With no value given, the key doubles as its value: "tab".CreateBundle() yields the
			// single entry tab→tab.
			return new Dictionary<string, string> { { key, value ?? key } }.ToBundle();
		}

		public static MvxBundle ToBundle(this Dictionary<string, string> dict)
		{
			return new MvxBundle(dict);
		}
	}
}
