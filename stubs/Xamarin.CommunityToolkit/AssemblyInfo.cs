// Stand-in for Xamarin.CommunityToolkit's XAML namespace: xmlns "http://xamarin.com/schemas/2020/toolkit"
// names the views of Xamarin.CommunityToolkit.UI.Views.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
