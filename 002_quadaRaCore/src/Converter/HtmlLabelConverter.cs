/*
 * Turns text containing Markdown-style links of the form [label](url) into a FormattedString whose
 * link spans are blue and open the URL on tap. ProcessString walks the raw text once, cutting it
 * into alternating text and link sections, and Convert maps each section to a span through
 * CreateSpan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Views;
using NLog;
using quadaRa.Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quadaRa.Core.Converter
{
    public class HtmlLabelConverter : OneWayConverter
    {
        /// <summary>
        /// Holds one parsed piece; it counts as a link when Link is not blank, otherwise as plain
        /// text.
        /// </summary>
        public class StringSection
        {
            #region Constructors
            public string Text { get; }
            public string Link { get; }

            public static StringSection NewLink(string description, string link)
            {
                return new StringSection(description, link);
            }

            public static StringSection NewText(string text)
            {
                return new StringSection(text, null);
            }

            private StringSection(string text, string link)
            {
                Text = text;
                Link = link;
            }

            public bool HasLink => !string.IsNullOrWhiteSpace(Link);
            public bool HasText => !string.IsNullOrWhiteSpace(Text);
            #endregion
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new FormattedString();

            foreach (var stringSection in ProcessString((string)value))
            {
                result.Spans.Add(CreateSpan(stringSection));
            }

            return result;
        }

        private Span CreateSpan(StringSection section)
        {
            if (section.HasLink)
            {
                var result = new Span
                {
                    Text = section.HasText ? section.Text : section.Link,
                    TextColor = Color.Blue,
                };

                result.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await Launcher.OpenAsync(new UriBuilder(section.Link).Uri))
                });

                return result;
            }

            // Whitespace-only text fails HasText but still gets a span, since this check only
            // rejects null or empty text.
            if (!string.IsNullOrEmpty(section.Text))
            {
                return new Span { Text = section.Text };
            }

            // Reached only for sections with neither link nor text, which ProcessString does
            // not emit.
            throw new ArgumentException("section is neither a link nor a text", nameof(section));
        }

        public IList<StringSection> ProcessString(string rawText)
        {
            // Group 1 is the bracketed label and group 2 the URL, whose domain must end in a dot
            // and 2 to 5 letters, optionally followed by a port and a path; case is ignored.
            var matcher = new Regex(@"\[(.*?)\]\(((http:\/\/|https:\/\/)?[a-z0-9]+([\-\.]{1}[a-z0-9]+)*\.[a-z]{2,5}(:[0-9]{1,5})?(\/\S*)?)\)", RegexOptions.Multiline | RegexOptions.IgnoreCase).Match(rawText);
            var sb = new StringBuilder("", rawText.Length);
            var resultList = new List<StringSection>();

            var originalIndex = 0;
            while (originalIndex < rawText.Length)
            {
                // Characters are copied one at a time until the position reaches the next match,
                // so text before a link is flushed as its own section first.
                if (matcher.Success && matcher.Index == originalIndex)
                {
                    if (sb.Length > 0)
                    {
                        resultList.Add(StringSection.NewText(sb.ToString()));
                        sb.Clear();
                    }
                    resultList.Add(StringSection.NewLink(matcher.Groups[1].Value, matcher.Groups[2].Value));
                    originalIndex += matcher.Length;
                    // Example: "Hi [label](url) end" with a matching url yields text "Hi ", a link
                    // section, then text " end".
                    matcher = matcher.NextMatch();
                }
                else
                {
                    sb.Append(rawText[originalIndex++]);
                }
            }
            // Flushes text after the last link; empty input yields an empty list.
            if (sb.Length > 0)
            {
                resultList.Add(StringSection.NewText(sb.ToString()));
            }

            return resultList;
        }

        private ICommand _navigationCommand = new Command<string>((url) =>
        {
            Mvx.IoCProvider.Resolve<IUriService>().Open(new Uri(url));
        });
    }
}
