// The phone stand-in's screen (stands in for the display, the touch screen and the Android platform of
// Xamarin.Forms that puts pages on it): shows the app's current page as text after each change, once
// the screen has been still for 100 ms, with a number on everything that can be tapped; creates the
// renderers the app exports for the elements on the page (and the platform's web view), sends the pages
// Appearing and Disappearing as they come and go, and carries out the user's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using SeekBar = Android.Widget.SeekBar;
using TextureView = Android.Views.TextureView;
using ViewGroup = Android.Views.ViewGroup;
using Application = Xamarin.Forms.Application;

namespace Phone
{
    sealed class Screen
    {
        public const string Help = "commands: tap <number or text>, press <number or text> (a long press), type <number> <text>, toggle <number> [on|off], slide <number> <value>, " +
                                   "answer <dialog button>, back, home, return, quit";

        const int MaxText = 160;
        static readonly object Output = new object();

        /// <summary>The phone's display: the process's stdout.</summary>
        public static System.IO.TextWriter Out { get; set; } = Console.Out;

        /// <summary>What a tap, a long press, typing, toggling or sliding does to a numbered line.</summary>
        sealed class Target
        {
            public string Caption;
            public Action Tap;
            public Action Press;
            public Action<string> Set;
        }

        readonly Handler _main = new Handler(Looper.MainLooper);
        readonly Dialogs _dialogs = new Dialogs();
        readonly Dictionary<VisualElement, IVisualElementRenderer> _renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        readonly Dictionary<(ItemsView, object), View> _itemViews = new Dictionary<(ItemsView, object), View>();
        readonly HashSet<VisualElement> _seen = new HashSet<VisualElement>();
        List<Page> _shown = new List<Page>();
        ViewGroup _content;
        Android.App.Activity _contentActivity;

        /// <summary>
        /// The launcher is in front: the app's top activity is stopped (the stand-in's activity
        /// manager keeps its life-cycle state to itself).
        /// </summary>
        static bool Home => AndroidHost.TopActivity is Android.App.Activity top &&
            typeof(Android.App.Activity).GetProperty("LifecycleState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(top)?.ToString() == "Stopped";

        StringBuilder _text;
        List<Target> _targets;
        List<Target> _printedTargets = new List<Target>();
        string _last, _printed, _error;
        long _lastChange, _lastPrint;

        /// <summary>Prints a one-off happening (a link opened, a permission asked) at once.</summary>
        public static void Event(string text)
        {
            lock (Output) Out.WriteLine("» " + text);
        }

        public void Start()
        {
            Xamarin.Forms.Internals.Registrar.Registered.Register(typeof(WebView), typeof(WebViewRenderer));
            _lastPrint = Environment.TickCount64;
            _main.Post(Tick);
        }

        void Tick()
        {
            try
            {
                Refresh();
            }
            catch (Exception e)
            {
                if (e.Message != _error) Event("screen: " + e.Message);
                _error = e.Message;
            }
            // The screen is rebuilt by polling every 50 ms on the main looper, whereas the
            // Xamarin.Forms Android platform redraws native views only when element properties
            // change; a failing rebuild is reported once per distinct message and polling carries
            // on.
            _main.PostDelayed(Tick, 50);
        }

        /// <summary>
        /// Builds the screen anew; prints it once it has not changed for 100 ms (a screen that keeps
        /// changing, once a second; a change of clock times alone, such as a call's running time, every 10 s).
        /// </summary>
        void Refresh()
        {
            _text = new StringBuilder();
            _targets = new List<Target>();
            _seen.Clear();
            var activity = AndroidHost.TopActivity;
            var formsPage = activity is FormsAppCompatActivity ? Application.Current?.MainPage : null;
            ShowPages(formsPage == null ? new List<Page>() : Chain(formsPage.Navigation.ModalStack.LastOrDefault() ?? formsPage));
            if (activity != _contentActivity)
            {
                Dispose(_renderers.Keys.ToList());
                _contentActivity = activity;
                _content = activity == null ? null : new ViewGroup(activity);
                activity?.Window.SetContentView(_content);
            }
            if (activity == null)
                Line("(home screen: the app is closed; 'return' starts it)");
            else if (Home)
                Line("(home screen: the app runs in the background; 'return' brings it back)");
            else if (formsPage == null)
                Line($"== {activity.GetType().Name} ==");
            else
                ShowPage();
            if (!Home)
            {
                Dispose(_renderers.Keys.Where(e => !_seen.Contains(e)).ToList());
                foreach (var item in _itemViews.Keys.Where(k => !_seen.Contains(k.Item1)).ToList())
                {
                    item.Item1.RemoveLogicalChild(_itemViews[item]);
                    _itemViews.Remove(item);
                }
            }
            if (activity != null && !Home)
                foreach (var dialog in _dialogs.Open)
                    Line(dialog.ToString());
            if (_dialogs.Loading != null) Line("loading: " + _dialogs.Loading);
            foreach (var shown in Notifications.Manager.GetActiveNotifications())
            {
                var id = shown.Id;
                Tappable("notification: " + Notifications.Describe(shown.Notification), () => Notifications.Manager.Tap(id));
            }

            var text = _text.ToString();
            var now = Environment.TickCount64;
            if (text != _last)
            {
                _last = text;
                _lastChange = now;
            }
            if (text == _printed || now - _lastChange < 100 && now - _lastPrint < 1000) return;
            if (Clockless(text) == Clockless(_printed) && now - _lastPrint < 10000) return;
            _printed = text;
            _lastPrint = now;
            _printedTargets = _targets;
            lock (Output)
            {
                Out.Write(text + "> " + Environment.NewLine);
                Out.Flush();
            }
        }

        /// <summary>
        /// The renderers of elements that left the screen are taken off it and disposed.
        /// </summary>
        void Dispose(List<VisualElement> elements)
        {
            foreach (var element in elements)
            {
                var renderer = _renderers[element];
                _renderers.Remove(element);
                if (renderer == null) continue;
                renderer.View.Parent?.RemoveView(renderer.View);
                renderer.Dispose();
            }
        }

        /// <summary>
        /// The pages on screen from the root to the one in front: a NavigationPage shows its top
        /// page, a TabbedPage its selected tab, a FlyoutPage its detail (and its flyout when open).
        /// </summary>
        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            while (page != null)
            {
                chain.Add(page);
                page = page switch
                {
                    FlyoutPage flyout => flyout.IsPresented ? flyout.Flyout : flyout.Detail,
                    NavigationPage navigation => navigation.CurrentPage,
                    TabbedPage tabbed => tabbed.CurrentPage,
                    _ => null
                };
            }
            return chain;
        }

        /// <summary>
        /// Pages that left the screen disappear (the front one first), pages that came appear (the
        /// root first), as the platform's page renderers tell them when detached and attached.
        /// </summary>
        void ShowPages(List<Page> chain)
        {
            foreach (var page in Enumerable.Reverse(_shown).Where(p => !chain.Contains(p)))
                ((IPageController)page).SendDisappearing();
            foreach (var page in chain.Where(p => !_shown.Contains(p)))
                ((IPageController)page).SendAppearing();
            _shown = chain;
        }

        /// <summary>
        /// The pages in front, laid out on the whole screen as the platform lays out its content,
        /// with their tabs, title views, toolbar items and content.
        /// </summary>
        void ShowPage()
        {
            var front = _shown.Last();
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            // The root page is laid out on Device.Info.ScaledScreenSize, the whole screen with no
            // status or action bar taken off, whereas the Android platform lays pages out in the
            // space the activity's content view is given.
            if (_shown[0].Bounds != screen) _shown[0].Layout(screen);
            else if (front.Bounds.Width <= 0) _shown[0].ForceLayout();
            Line($"== {(string.IsNullOrEmpty(front.Title) ? "" : front.Title + " ")}({front.GetType().Name}) ==");
            foreach (var page in _shown)
            {
                Render(page);
                if (page is TabbedPage tabbed)
                {
                    var tabs = new List<string>();
                    foreach (var tab in tabbed.Children)
                    {
                        var selected = tab;
                        tabs.Add(Number(new Target { Caption = tab.Title, Tap = () => tabbed.CurrentPage = selected }) + " " + tab.Title + (tab == tabbed.CurrentPage ? "*" : ""));
                    }
                    Line("tabs: " + string.Join(" | ", tabs));
                }
                if (NavigationPage.GetTitleView(page) is View titleView) Walk(titleView, 1, null);
            }
            foreach (var item in front.ToolbarItems)
            {
                var toolbarItem = item;
                if (((IMenuItemController)item).IsEnabled) Tappable("<" + item.Text + ">", () => ((IMenuItemController)toolbarItem).Activate());
            }
            if (front is ContentPage content && content.Content != null) Walk(content.Content, 1, null);
        }

        /// <summary>
        /// Shows an element and what it holds. Inside a tappable element (caption not null) texts
        /// and icons go into its caption; its own controls get lines below it.
        /// </summary>
        void Walk(Element element, int depth, List<string> caption)
        {
            if (element is VisualElement visual)
            {
                Render(visual);
                if (!visual.IsVisible) return;
            }
            var enabled = (element as VisualElement)?.IsEnabled ?? true;
            var renderer = element is VisualElement v && _renderers.TryGetValue(v, out var r) ? r : null;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (string.IsNullOrWhiteSpace(text)) break;
                    if (Taps(label, renderer) is Action tapLabel && enabled) Tappable(Short(text), tapLabel, depth);
                    else if (caption != null) caption.Add(Short(text));
                    else Line(Short(text), depth);
                    return;
                // A tap sends Pressed, Released and Clicked in one go; on Android the button
                // renderer sends Pressed and Released from touch events and Clicked from the
                // native click, so the three can be spread over time there.
                case Button button:
                    Control("<" + button.Text + ">", enabled, () =>
                    {
                        var controller = (IButtonController)button;
                        controller.SendPressed();
                        controller.SendReleased();
                        controller.SendClicked();
                    }, null, depth);
                    return;
                case ImageButton imageButton:
                    Control("<" + Describe(imageButton.Source) + ">", enabled, () =>
                    {
                        var controller = (IButtonController)imageButton;
                        controller.SendPressed();
                        controller.SendReleased();
                        controller.SendClicked();
                    }, null, depth);
                    return;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    var value = input is Entry { IsPassword: true } ? new string('•', input.Text?.Length ?? 0) : input.Text;
                    Control($"entry{(string.IsNullOrEmpty(placeholder) ? "" : " \"" + placeholder + "\"")}: {value}", enabled, null,
                        typed => input.Text = typed, depth);
                    return;
                case Switch toggle:
                    Control("switch: " + (toggle.IsToggled ? "on" : "off"), enabled, () => toggle.IsToggled = !toggle.IsToggled,
                        state => toggle.IsToggled = OnOff(state, toggle.IsToggled), depth);
                    return;
                case CheckBox check:
                    Control("checkbox: " + (check.IsChecked ? "on" : "off"), enabled, () => check.IsChecked = !check.IsChecked,
                        state => check.IsChecked = OnOff(state, check.IsChecked), depth);
                    return;
                case Slider slider:
                    Control($"slider: {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})", enabled, null,
                        value => Slide(slider, renderer, double.Parse(value, CultureInfo.InvariantCulture)), depth);
                    return;
                case Picker picker:
                    var choices = picker.Items.ToArray();
                    Control($"picker{(string.IsNullOrEmpty(picker.Title) ? "" : " \"" + picker.Title + "\"")}: {picker.SelectedItem}", enabled,
                        () => _dialogs.Show(Dialogs.Join("choose", picker.Title, null), choices.Append("Cancel").ToArray(), "Cancel", default)
                            .ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                            {
                                if (Array.IndexOf(choices, t.Result) is var index && index >= 0) picker.SelectedIndex = index;
                            })), null, depth);
                    return;
                case Image image when caption != null:
                    if (image.Source != null) caption.Add(Icon + Describe(image.Source));
                    return;
                case Image { Source: { } and not FileImageSource } picture when Taps(picture, renderer) == null:
                    Line("picture", depth);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Line("(busy)", depth);
                    return;
                case ProgressBar progress:
                    Line($"progress: {progress.Progress:P0}", depth);
                    return;
                case WebView when renderer is WebViewRenderer web:
                    foreach (var (pageText, link) in web.Page)
                    {
                        if (link == null) Line(Short(pageText), depth);
                        else Tappable("link: " + pageText, () => web.Follow(link), depth);
                    }
                    return;
                case ListView list:
                    ShowList(list, depth);
                    return;
                case IndicatorView indicators when indicators.IndicatorLayout != null:
                    var positions = new List<string>();
                    foreach (var indicator in indicators.IndicatorLayout.Children)
                    {
                        var position = positions.Count;
                        Render(indicator);
                        var select = Taps(indicator, null) ?? (() => indicators.Position = position);
                        positions.Add(Number(new Target { Caption = (position + 1).ToString(), Tap = select }) + (position == indicators.Position ? "*" : ""));
                    }
                    Line("pages: " + string.Join(" ", positions), depth);
                    return;
                case ItemsView items:
                    ShowItems(items, depth);
                    return;
            }
            if (renderer?.View is AView native && Find<TextureView>(native) is TextureView video)
                Line(video.SurfaceTexture is { FrameCount: > 0 } texture ? $"video: {texture.FrameWidth}x{texture.FrameHeight}" : "video: no picture", depth);
            if (Taps(element, renderer) is Action tap && enabled)
            {
                var own = new List<string>();
                var line = _text.Length;
                var target = new Target { Tap = tap };
                _targets.Add(target);
                var number = _targets.Count;
                foreach (var child in ((IElementController)element).LogicalChildren) Walk(child, depth + 1, own);
                target.Caption = Join(element is Image icon ? own.Append(Icon + Describe(icon.Source)).ToList() : own, element.GetType().Name);
                _text.Insert(line, Indent(depth) + $"[{number}] {target.Caption}" + Environment.NewLine);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren) Walk(child, depth, caption);
        }

        /// <summary>
        /// The list's rows as its renderer makes them: the templated cells, grouped under their headers.
        /// </summary>
        void ShowList(ListView list, int depth)
        {
            if (list.HeaderElement != null) Walk(list.HeaderElement, depth, null);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
                for (var group = 0; group < items.Count; group++)
                {
                    var rows = items.GetGroup(group);
                    if (rows.HeaderContent != null) ShowCell(list, rows.HeaderContent, depth, null);
                    for (var row = 0; row < rows.Count; row++)
                    {
                        int g = group, i = row;
                        var cell = rows[row];
                        // Row taps call NotifyRowTapped directly with the group and row index; on
                        // Android the ListView renderer reaches it through the native list's item
                        // click.
                        ShowCell(list, cell, depth, () => list.NotifyRowTapped(g, i, cell));
                    }
                }
            else
                for (var row = 0; row < items.Count; row++)
                {
                    var i = row;
                    var cell = items[row];
                    ShowCell(list, cell, depth, () => list.NotifyRowTapped(i, cell));
                }
            if (list.FooterElement != null) Walk(list.FooterElement, depth, null);
        }

        void ShowCell(ListView list, Cell cell, int depth, Action tap)
        {
            var caption = new List<string>();
            switch (cell)
            {
                case TextCell text:
                    caption.AddRange(new[] { text.Text, text.Detail }.Where(s => !string.IsNullOrEmpty(s)));
                    break;
                case SwitchCell switchCell:
                    caption.Add(switchCell.Text + ": " + (switchCell.On ? "on" : "off"));
                    tap = () => switchCell.On = !switchCell.On;
                    break;
                case ViewCell { View: { } view } when !view.IsVisible:
                    return;
            }
            if (!cell.IsEnabled) tap = null;
            var line = _text.Length;
            var target = tap == null ? null : new Target { Tap = tap };
            if (target != null) _targets.Add(target);
            var number = _targets.Count;
            if (cell is ViewCell { View: { } content })
            {
                Walk(content, depth + 1, caption);
                if (target != null) target.Press = LongPress(content);
            }
            var shown = "• " + Join(caption, cell.BindingContext?.ToString());
            if (target != null) target.Caption = shown;
            _text.Insert(line, Indent(depth) + (target != null ? $"[{number}] " : "") + shown + Environment.NewLine);
        }

        /// <summary>
        /// A CollectionView's items or a CarouselView's current item, each made from its template as
        /// the renderer does; with a selection mode, tapping an item selects it (or, with multiple
        /// selection, selects or deselects it).
        /// </summary>
        void ShowItems(ItemsView items, int depth)
        {
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            // A CarouselView shows only the item at its Position, with no neighbouring items
            // peeking in as a real carousel may show them.
            if (items is CarouselView carousel) source = source.Skip(carousel.Position).Take(1).ToList();
            if (source.Count == 0 && items.EmptyView is string empty) Line(Short(empty), depth);
            else if (source.Count == 0 && items.EmptyView is View emptyView) Walk(emptyView, depth, null);
            // Every item in the source gets a view made from its template and is kept until the
            // ItemsView leaves the screen, whereas the Android CollectionView renderer uses a
            // RecyclerView that makes and recycles views only for the rows in sight.
            foreach (var item in source)
            {
                if (!_itemViews.TryGetValue((items, item), out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    items.AddLogicalChild(view);
                    _itemViews[(items, item)] = view;
                }
                if (items is SelectableItemsView { SelectionMode: not SelectionMode.None } selectable)
                {
                    var caption = new List<string>();
                    var line = _text.Length;
                    var selected = item;
                    var multiple = selectable.SelectionMode == SelectionMode.Multiple;
                    var target = new Target
                    {
                        Tap = () =>
                        {
                            if (!multiple) selectable.SelectedItem = selected;
                            else if (!selectable.SelectedItems.Remove(selected)) selectable.SelectedItems.Add(selected);
                        }
                    };
                    _targets.Add(target);
                    var number = _targets.Count;
                    Walk(view, depth + 1, caption);
                    target.Caption = "• " + Join(caption, item?.ToString());
                    _text.Insert(line, Indent(depth) + $"[{number}] {target.Caption}{((multiple ? selectable.SelectedItems.Contains(item) : Equals(selectable.SelectedItem, item)) ? " *" : "")}" + Environment.NewLine);
                }
                else
                {
                    Walk(view, depth, null);
                }
            }
        }

        /// <summary>
        /// The renderer the app exports for the element's type (or the platform's web view), made and
        /// handed the element once, as the platform does; an element with effects gets a plain one
        /// so that its platform effects attach.
        /// </summary>
        void Render(VisualElement element)
        {
            _seen.Add(element);
            if (_renderers.ContainsKey(element) || _content == null) return;
            IVisualElementRenderer renderer = null;
            try
            {
                renderer = Platform.CreateRendererWithContext(element, _content.Context);
                // An element whose type has no renderer gets none here unless it has effects, in
                // which case a bare EffectsRenderer is made so that the effects can attach; on
                // Android the platform gives every such element a default renderer.
                if (renderer == null && element.Effects.Count > 0)
                {
                    renderer = new EffectsRenderer(_content.Context);
                    renderer.SetElement(element);
                }
            }
            catch (Exception e)
            {
                Event($"renderer of {element.GetType().Name}: {e.GetBaseException().Message}");
            }
            _renderers[element] = renderer;
            if (renderer != null) _content.AddView(renderer.View);
        }

        /// <summary>A renderer with no native control of its own: the platform effects attach to it.</summary>
        sealed class EffectsRenderer : VisualElementRenderer<VisualElement>
        {
            public EffectsRenderer(Android.Content.Context context) : base(context) { }
        }

        /// <summary>
        /// What a tap on the element does: a native view made clickable (by the renderer or an
        /// effect) is clicked, else its tap gesture recognizers fire; null when it takes no taps.
        /// </summary>
        static Action Taps(Element element, IVisualElementRenderer renderer)
        {
            if (renderer?.View is AView native && FindClickable(native) is AView clickable) return () => clickable.PerformClick();
            if (element is View view && !view.InputTransparent && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps)
                return () => taps.ForEach(t => t.SendTapped(view));
            return null;
        }

        static AView FindClickable(AView view) => view.Clickable ? view : Children(view).Select(FindClickable).FirstOrDefault(v => v != null);

        /// <summary>
        /// What a long press on the element does: the first native view in it made long-clickable (by its renderer or
        /// an effect) gets it, as Android hands it to the view under the finger; null when none takes long presses.
        /// </summary>
        Action LongPress(Element element)
        {
            if (element is VisualElement visual && _renderers.TryGetValue(visual, out var renderer) && renderer?.View is AView native &&
                FindLongClickable(native) is AView view)
                return () => view.PerformLongClick();
            return ((IElementController)element).LogicalChildren.Select(LongPress).FirstOrDefault(press => press != null);
        }

        static AView FindLongClickable(AView view) => view.LongClickable ? view : Children(view).Select(FindLongClickable).FirstOrDefault(v => v != null);

        static T Find<T>(AView view) where T : AView => view as T ?? Children(view).Select(Find<T>).FirstOrDefault(v => v != null);

        static IEnumerable<AView> Children(AView view)
        {
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    yield return group.GetChildAt(i);
        }

        /// <summary>
        /// A finger on the slider: the renderer's SeekBar when it has one, else the value itself.
        /// </summary>
        static void Slide(Slider slider, IVisualElementRenderer renderer, double value)
        {
            if (renderer?.View is AView native && Find<SeekBar>(native) is SeekBar seekBar)
            {
                var range = slider.Maximum - slider.Minimum;
                seekBar.Slide(range <= 0 ? 0 : (int)Math.Round((value - slider.Minimum) / range * seekBar.Max));
            }
            else
            {
                // With no SeekBar found in the renderer, the value is set on the Slider directly,
                // so no native drag events come before the change as they would under a real
                // finger.
                slider.Value = value;
            }
        }

        static string Clockless(string text) => text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, @"\d+:\d\d", "");

        static bool OnOff(string state, bool current) => state?.Trim().ToLowerInvariant() switch
        {
            "on" or "true" or "1" => true,
            "off" or "false" or "0" => false,
            _ => !current
        };

        const string Icon = "\0";

        static string Describe(ImageSource source) => source is FileImageSource file ? System.IO.Path.GetFileNameWithoutExtension(file.File) : source?.GetType().Name ?? "image";

        /// <summary>A caption: its texts, else the names of its icons, else the fallback.</summary>
        static string Join(List<string> caption, string fallback)
        {
            var texts = caption.Where(c => !c.StartsWith(Icon, StringComparison.Ordinal)).ToList();
            var shown = texts.Count > 0 ? texts : caption.Select(c => c.Substring(Icon.Length)).ToList();
            return shown.Count > 0 ? string.Join(" · ", shown) : fallback;
        }

        static string Short(string text)
        {
            text = text.Replace("\r", "").Replace('\n', ' ').Trim();
            return text.Length > MaxText ? text.Substring(0, MaxText) + "…" : text;
        }

        static string Indent(int depth) => new string(' ', 2 * depth);

        void Line(string text, int depth = 0) => _text.Append(Indent(depth)).Append(text).Append(Environment.NewLine);

        string Number(Target target)
        {
            _targets.Add(target);
            return $"[{_targets.Count}]";
        }

        void Tappable(string caption, Action tap, int depth = 0) => Line(Number(new Target { Caption = caption, Tap = tap }) + " " + caption, depth);

        void Control(string caption, bool enabled, Action tap, Action<string> set, int depth)
        {
            if (!enabled) Line(caption + " (disabled)", depth);
            else Line(Number(new Target { Caption = caption, Tap = tap, Set = set }) + " " + caption, depth);
        }

        /// <summary>
        /// Carries out one command line on the main thread; the screen shows what it changed.
        /// </summary>
        public void Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            var rest = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "tap" when Find(rest) is Target target && target.Tap != null:
                        target.Tap();
                        break;
                    case "press" when Find(rest) is Target target && target.Press != null:
                        target.Press();
                        break;
                    case "type" when words.Length >= 2 && Find(words[1]) is Target target && target.Set != null:
                        target.Set(words.Length > 2 ? words[2] : "");
                        break;
                    case "toggle" when words.Length >= 2 && Find(words[1]) is Target target && target.Set != null:
                        target.Set(words.Length > 2 ? words[2] : null);
                        break;
                    case "slide" when words.Length == 3 && Find(words[1]) is Target target && target.Set != null:
                        target.Set(words[2]);
                        break;
                    case "answer" when _dialogs.Open.LastOrDefault(d => d.Buttons.Any(b => Matches(b, rest))) is Dialog dialog:
                        dialog.Answer(dialog.Buttons.First(b => Matches(b, rest)));
                        break;
                    case "back" when _dialogs.Open.LastOrDefault(d => d.Cancel != null) is Dialog dialog && !Home:
                        dialog.Answer(dialog.Cancel);
                        break;
                    case "back":
                        if (!Home) AndroidHost.Back();
                        break;
                    case "home":
                        AndroidHost.Home();
                        break;
                    case "return":
                        if (AndroidHost.TopActivity == null) AndroidHost.Launch(Program.App);
                        else AndroidHost.Return();
                        break;
                    case "quit":
                        lock (Output) Out.Flush();
                        Environment.Exit(0);
                        break;
                    default:
                        Event("not on the screen, or not a command: " + line.Trim() + " (" + Help + ")");
                        break;
                }
            }
            catch (Exception e)
            {
                Event($"{line.Trim()}: {e.GetBaseException().Message}");
                Console.Error.WriteLine(e);
            }
        }

        static bool Matches(string button, string answer) => string.Equals(button, answer, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The numbered line the user means: by its number on the screen shown, else the first whose
        /// text is the given text, else the first that contains it.
        /// </summary>
        Target Find(string what)
        {
            if (int.TryParse(what, out var number))
                return number >= 1 && number <= _printedTargets.Count ? _printedTargets[number - 1] : null;
            static string Bare(string s) => s?.Trim('<', '>', '•', ' ');
            return _printedTargets.FirstOrDefault(t => string.Equals(Bare(t.Caption), what, StringComparison.OrdinalIgnoreCase))
                ?? _printedTargets.FirstOrDefault(t => t.Caption?.Contains(what, StringComparison.OrdinalIgnoreCase) == true);
        }
    }
}
