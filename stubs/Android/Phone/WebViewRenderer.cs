// The phone stand-in's web view (stands in for Xamarin.Forms' Android WebViewRenderer and the system
// WebView): loads the element's source (the app's assets under file:///android_asset/, inline HTML, or
// a page on 127.0.0.1), shows it as text with its links, and follows a tapped link as a web view does:
// Navigating first (the app may cancel it), then the load and Navigated.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Phone
{
    sealed class WebViewRenderer : ViewRenderer<WebView, AView>
    {
        const string AssetUrl = "file:///android_asset/";
        static readonly HttpClient Http = new HttpClient();

        string _url;

        public WebViewRenderer(Context context) : base(context) { }

        /// <summary>The page as shown: text paragraphs, and links (Link set) that can be tapped.</summary>
        public List<(string Text, string Link)> Page { get; } = new List<(string, string)>();

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Load();
        }

        void Load()
        {
            switch (Element.Source)
            {
                case UrlWebViewSource url when url.Url != null:
                    Navigate(url.Url);
                    break;
                case HtmlWebViewSource html:
                    _url = html.BaseUrl;
                    Show(html.Html);
                    break;
            }
        }

        /// <summary>
        /// A tap on a link: the web view goes there unless the app cancels it.
        /// </summary>
        public void Follow(string link) => Navigate(_url != null && Uri.TryCreate(new Uri(_url), link, out var absolute) ? absolute.ToString() : link);

        void Navigate(string url)
        {
            var controller = (IWebViewController)Element;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel) return;
            string html = null;
            try
            {
                if (url.StartsWith(AssetUrl, StringComparison.Ordinal))
                    using (var reader = new StreamReader(Context.Assets.Open(url.Substring(AssetUrl.Length))))
                        html = reader.ReadToEnd();
                else if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback)
                    html = Http.GetStringAsync(uri).Result;
            }
            catch (Exception)
            {
            }
            _url = url;
            Show(html ?? "Web page not available: " + url);
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url,
                html == null ? WebNavigationResult.Failure : WebNavigationResult.Success));
        }

        void Show(string html)
        {
            Page.Clear();
            html = Regex.Replace(html ?? "", @"<(head|script|style)[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
            var at = 0;
            foreach (Match link in Regex.Matches(html, @"<a\s[^>]*href=""([^""]*)""[^>]*>([\s\S]*?)</a>", RegexOptions.IgnoreCase))
            {
                AddText(html.Substring(at, link.Index - at));
                Page.Add((Text(link.Groups[2].Value), WebUtility.HtmlDecode(link.Groups[1].Value)));
                at = link.Index + link.Length;
            }
            AddText(html.Substring(at));
        }

        void AddText(string html)
        {
            foreach (var block in Regex.Split(html, @"<(?:/?(?:p|div|h\d|li|ul|ol|tr|table|body|html)\b[^>]*|br\s*/?)>", RegexOptions.IgnoreCase))
            {
                var text = Text(block);
                if (text.Length > 0) Page.Add((text, null));
            }
        }

        static string Text(string html) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")), @"\s+", " ").Trim();
    }
}
