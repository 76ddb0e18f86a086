// Stand-in for Xamarin.CommunityToolkit's TabView: a Forms view with a strip of TabViewItem headers
// and the content of the selected tab. With TabItemsSource set, each source item gets a header from
// TabViewItemDataTemplate and a content view from TabContentDataTemplate; tapping a header selects
// its tab.
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class TabView : ContentView
    {
        public delegate void TabSelectionChangedEventHandler(object sender, TabSelectionChangedEventArgs e);

        public static readonly BindableProperty TabItemsSourceProperty =
            BindableProperty.Create(nameof(TabItemsSource), typeof(IList), typeof(TabView),
                propertyChanged: (b, o, n) => ((TabView)b).CreateItems());

        public static readonly BindableProperty TabViewItemDataTemplateProperty =
            BindableProperty.Create(nameof(TabViewItemDataTemplate), typeof(DataTemplate), typeof(TabView),
                propertyChanged: (b, o, n) => ((TabView)b).CreateItems());

        public static readonly BindableProperty TabContentDataTemplateProperty =
            BindableProperty.Create(nameof(TabContentDataTemplate), typeof(DataTemplate), typeof(TabView),
                propertyChanged: (b, o, n) => ((TabView)b).CreateItems());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((TabView)b).OnSelectedIndexChanged((int)n));

        public static readonly BindableProperty IsTabStripVisibleProperty =
            BindableProperty.Create(nameof(IsTabStripVisible), typeof(bool), typeof(TabView), true,
                propertyChanged: (b, o, n) => ((TabView)b).Arrange());

        public static readonly BindableProperty TabStripHeightProperty =
            BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), 48d,
                propertyChanged: (b, o, n) => ((TabView)b).Arrange());

        public static readonly BindableProperty TabStripPlacementProperty =
            BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top,
                propertyChanged: (b, o, n) => ((TabView)b).Arrange());

        public static readonly BindableProperty TabIndicatorColorProperty =
            BindableProperty.Create(nameof(TabIndicatorColor), typeof(Color), typeof(TabView), Color.Default,
                propertyChanged: (b, o, n) => ((TabView)b).Arrange());

        public static readonly BindableProperty TabIndicatorPlacementProperty =
            BindableProperty.Create(nameof(TabIndicatorPlacement), typeof(TabIndicatorPlacement), typeof(TabView), TabIndicatorPlacement.Bottom,
                propertyChanged: (b, o, n) => ((TabView)b).Arrange());

        public static readonly BindableProperty TabContentBackgroundColorProperty =
            BindableProperty.Create(nameof(TabContentBackgroundColor), typeof(Color), typeof(TabView), Color.Default,
                propertyChanged: (b, o, n) => ((TabView)b)._contents.BackgroundColor = (Color)n);

        private readonly Grid _layout = new Grid { RowSpacing = 0 };
        private readonly Grid _strip = new Grid { ColumnSpacing = 0 };
        private readonly BoxView _indicator = new BoxView { HeightRequest = 2 };
        /// <summary>
        /// Every tab's content sits in this one grid and is shown or hidden by visibility, so
        /// contents cannot be swiped between as in the toolkit, which shows them in a CarouselView.
        /// </summary>
        private readonly Grid _contents = new Grid();
        private readonly List<View> _tabContents = new List<View>();

        public TabView()
        {
            _layout.Children.Add(_contents);
            _layout.Children.Add(_strip);
            _strip.Children.Add(_indicator);
            Content = _layout;
            Arrange();
        }

        public event TabSelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// The headers, in the order of TabItemsSource.
        /// </summary>
        public List<TabViewItem> TabItems { get; } = new List<TabViewItem>();

        public IList TabItemsSource
        {
            get => (IList)GetValue(TabItemsSourceProperty);
            set => SetValue(TabItemsSourceProperty, value);
        }

        public DataTemplate TabViewItemDataTemplate
        {
            get => (DataTemplate)GetValue(TabViewItemDataTemplateProperty);
            set => SetValue(TabViewItemDataTemplateProperty, value);
        }

        public DataTemplate TabContentDataTemplate
        {
            get => (DataTemplate)GetValue(TabContentDataTemplateProperty);
            set => SetValue(TabContentDataTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool IsTabStripVisible
        {
            get => (bool)GetValue(IsTabStripVisibleProperty);
            set => SetValue(IsTabStripVisibleProperty, value);
        }

        public double TabStripHeight
        {
            get => (double)GetValue(TabStripHeightProperty);
            set => SetValue(TabStripHeightProperty, value);
        }

        public TabStripPlacement TabStripPlacement
        {
            get => (TabStripPlacement)GetValue(TabStripPlacementProperty);
            set => SetValue(TabStripPlacementProperty, value);
        }

        public Color TabIndicatorColor
        {
            get => (Color)GetValue(TabIndicatorColorProperty);
            set => SetValue(TabIndicatorColorProperty, value);
        }

        public TabIndicatorPlacement TabIndicatorPlacement
        {
            get => (TabIndicatorPlacement)GetValue(TabIndicatorPlacementProperty);
            set => SetValue(TabIndicatorPlacementProperty, value);
        }

        public Color TabContentBackgroundColor
        {
            get => (Color)GetValue(TabContentBackgroundColorProperty);
            set => SetValue(TabContentBackgroundColorProperty, value);
        }

        /// <summary>
        /// Builds a header and a content view for every source item, then keeps the selection in
        /// range: the first tab when there was none.
        /// </summary>
        private void CreateItems()
        {
            // Only TabItemsSource builds tabs here: TabViewItems added straight to TabItems are
            // cleared and never shown, unlike the toolkit, where TabItems is an observable
            // collection that XAML fills and the view lays out.
            TabItems.Clear();
            _tabContents.Clear();
            _strip.Children.Clear();
            _strip.ColumnDefinitions.Clear();
            _contents.Children.Clear();

            var source = TabItemsSource;
            if (source != null && TabViewItemDataTemplate != null)
            {
                foreach (var item in source)
                {
                    var header = Create(TabViewItemDataTemplate, item);
                    var tabItem = header as TabViewItem ?? new TabViewItem { Content = header as View };
                    tabItem.BindingContext = item;
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => SelectedIndex = TabItems.IndexOf(tabItem);
                    tabItem.GestureRecognizers.Add(tap);
                    _strip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    Grid.SetColumn(tabItem, TabItems.Count);
                    _strip.Children.Add(tabItem);
                    TabItems.Add(tabItem);

                    var content = TabContentDataTemplate == null ? null : Create(TabContentDataTemplate, item) as View;
                    if (content != null)
                    {
                        if (content.BindingContext == null)
                            content.BindingContext = item;
                        _contents.Children.Add(content);
                    }

                    _tabContents.Add(content);
                }
            }

            _strip.Children.Add(_indicator);
            var count = TabItems.Count;
            var index = count == 0 ? -1 : SelectedIndex < 0 || SelectedIndex >= count ? 0 : SelectedIndex;
            if (index != SelectedIndex)
                SelectedIndex = index;
            else
                ShowSelection();
        }

        private object Create(DataTemplate template, object item)
        {
            var selected = template is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : template;
            return selected?.CreateContent();
        }

        private void OnSelectedIndexChanged(int index)
        {
            ShowSelection();
            SelectionChanged?.Invoke(this, new TabSelectionChangedEventArgs(index));
        }

        /// <summary>
        /// Only the selected tab's content is visible, and only its header is selected.
        /// </summary>
        private void ShowSelection()
        {
            var index = SelectedIndex;
            for (var i = 0; i < TabItems.Count; i++)
            {
                TabItems[i].IsSelected = i == index;
                if (_tabContents[i] != null)
                    _tabContents[i].IsVisible = i == index;
            }

            _indicator.IsVisible = IsTabStripVisible && index >= 0 && index < TabItems.Count;
            if (_indicator.IsVisible)
                Grid.SetColumn(_indicator, index);
        }

        /// <summary>
        /// Puts the strip above or below the content, and the indicator on the chosen edge of the
        /// strip, under the selected header.
        /// </summary>
        private void Arrange()
        {
            var bottom = TabStripPlacement == TabStripPlacement.Bottom;
            _layout.RowDefinitions.Clear();
            _layout.RowDefinitions.Add(new RowDefinition { Height = bottom ? GridLength.Star : new GridLength(TabStripHeight) });
            _layout.RowDefinitions.Add(new RowDefinition { Height = bottom ? new GridLength(TabStripHeight) : GridLength.Star });
            var stripRow = bottom ? 1 : 0;
            Grid.SetRow(_contents, bottom ? 0 : 1);
            Grid.SetRow(_strip, stripRow);

            _strip.IsVisible = IsTabStripVisible;
            _layout.RowDefinitions[stripRow].Height = IsTabStripVisible ? new GridLength(TabStripHeight) : new GridLength(0);
            _indicator.IsVisible = IsTabStripVisible && SelectedIndex >= 0 && SelectedIndex < TabItems.Count;
            _indicator.Color = TabIndicatorColor;
            _indicator.VerticalOptions = TabIndicatorPlacement == TabIndicatorPlacement.Bottom ? LayoutOptions.End : LayoutOptions.Start;
        }
    }
}
