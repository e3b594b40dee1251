// Stand-in for the phone's screen and touch: prints what is on screen (the page on top, popups
// above it, an open action sheet or device prompt above all) and carries out the console's
// commands on the main loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BELBEVIO.Controls;
using BELBEVIO.Host.Platform;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.Fingerprint;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BELBEVIO.Host
{
    public class Phone
    {
        public const string Commands = "show | tap TEXT | type FIELD TEXT | date FIELD yyyy-MM-dd | toggle TEXT [on|off] | back | menu | finger yes|no | allow yes|no | network on|off | wait SECONDS | quit";

        readonly MainLoop loop;

        readonly HostNotifications notifications;

        public Phone(MainLoop loop, HostNotifications notifications)
        {
            this.loop = loop;
            this.notifications = notifications;
        }

        /// <summary>
        /// One line of the screen: its kind, text, the names it is found by and what a tap does.
        /// </summary>
        class Item
        {
            public int Depth;
            public string Kind;
            public string Text;
            public List<string> Keys = new List<string>();
            public Element Element;
            public Action Tap;
            public bool Disabled;
        }

        /// <summary>
        /// Waits until the main loop has run no work for 400 ms (at most 5 s).
        /// </summary>
        public void Settle()
        {
            var start = Environment.TickCount64;
            do
            {
                Thread.Sleep(50);
            }
            while (Environment.TickCount64 - loop.LastWork < 400 && Environment.TickCount64 - start < 5000);
        }

        public string Show() => loop.InvokeAsync(() =>
        {
            var text = new StringBuilder();
            foreach (var (title, items) in Layers())
            {
                text.AppendLine($"== {title} ==");
                foreach (var item in items)
                    text.AppendLine($"{new string(' ', 2 * item.Depth + 2)}{item.Kind,-7} {item.Text?.Replace("\n", " / ")}{(item.Disabled ? " [disabled]" : "")}");
            }
            return text.ToString();
        }).GetAwaiter().GetResult();

        /// <summary>
        /// Runs one command, lets the loop settle and gives what it said followed by the screen.
        /// </summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            var yes = arg == "yes" || arg == "on";
            string said = null;
            switch (parts[0].ToLowerInvariant())
            {
                case "":
                case "show":
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture)));
                    break;
                case "finger":
                    said = Run(() => CrossFingerprint.Current.Answer(yes) ? null : "no fingerprint prompt is open");
                    break;
                case "allow":
                    Run(() => notifications.Answer(yes));
                    break;
                case "network":
                    Run(() => Connectivity.Switch(yes));
                    break;
                case "menu":
                    said = Run(() =>
                    {
                        var menu = Chain().OfType<MasterDetailPage>().LastOrDefault();
                        if (menu == null)
                            return "no menu on this screen";
                        menu.IsPresented = true;
                        return null;
                    });
                    break;
                case "back":
                    said = Run(Back);
                    break;
                case "tap":
                case "type":
                case "date":
                case "toggle":
                    said = Run(() => Act(parts[0].ToLowerInvariant(), arg));
                    break;
                default:
                    said = "commands: " + Commands;
                    break;
            }
            Settle();
            return (said == null ? string.Empty : $"({said})\n") + Show();
        }

        T Run<T>(Func<T> function) => loop.InvokeAsync(function).GetAwaiter().GetResult();

        void Run(Action action) => loop.InvokeAsync(action).GetAwaiter().GetResult();

        /// <summary>
        /// The modal page on top or the main page, through navigation pages to their current page
        /// and master-detail pages to their master (while presented) or detail.
        /// </summary>
        static List<Page> Chain()
        {
            var modals = Application.Current?.MainPage?.Navigation.ModalStack;
            var page = modals?.Count > 0 ? modals[modals.Count - 1] : Application.Current?.MainPage;
            var chain = new List<Page>();
            for (; page != null; page = (page as NavigationPage)?.CurrentPage ?? (page is MasterDetailPage md ? (md.IsPresented ? md.Master : md.Detail) : null))
                chain.Add(page);
            return chain;
        }

        /// <summary>
        /// What is on screen, the bottom layer first: the page, each popup, then an open action
        /// sheet or device prompt.
        /// </summary>
        List<(string Title, List<Item> Items)> Layers()
        {
            var layers = new List<(string, List<Item>)>();
            var chain = Chain();
            var page = chain.LastOrDefault();
            if (page != null)
            {
                var title = NavigationPage.GetTitleView(page) is Label titleView ? titleView.Text : page.Title;
                var back = page.Parent is NavigationPage stack && stack.Navigation.NavigationStack.Count > 1 ? " [< back]" : "";
                var menu = chain.Any(p => p is MasterDetailPage) ? " [menu]" : "";
                layers.Add(($"{page.GetType().Name} \"{title}\"{back}{menu}", Walk(page)));
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                layers.Add(($"popup {popup.GetType().Name}", Walk(popup)));
            var sheet = Screen.ActionSheet;
            if (sheet != null)
            {
                var buttons = (sheet.Buttons ?? new string[0]).Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null);
                layers.Add(($"action sheet \"{sheet.Title}\"", buttons.Select(b => new Item { Kind = "button", Text = b, Keys = { b }, Tap = () => Screen.AnswerActionSheet(b) }).ToList()));
            }
            var prompt = CrossFingerprint.Current.Prompt;
            if (prompt != null)
                layers.Add(($"fingerprint prompt \"{prompt.Reason}\" (finger yes|no)", new List<Item>()));
            if (notifications.IsAsking)
                layers.Add(("notification permission prompt \"Allow BELBEVIO to send you notifications?\" (allow yes|no)", new List<Item>()));
            return layers;
        }

        static List<Item> Walk(Element element)
        {
            var items = new List<Item>();
            Walk(element, 0, items);
            return items;
        }

        static void Walk(Element element, int depth, List<Item> items, bool row = false)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0 || visual.Scale <= 0))
                return;
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null || row)
            {
                var inner = new List<Item>();
                Content(element, depth + 1, inner);
                Group(element, tap != null ? "tap" : "row", tap == null ? null : () => tap.SendTapped((View)element), depth, inner, items);
                return;
            }
            Content(element, depth, items);
        }

        /// <summary>
        /// A row or tappable area: one line when it holds only texts and images, else its own line
        /// with its content below.
        /// </summary>
        static void Group(Element element, string kind, Action tapped, int depth, List<Item> inner, List<Item> items)
        {
            if (inner.Count == 0)
                return;
            if (tapped == null && inner.Count == 1)
            {
                inner[0].Depth = depth;
                items.Add(inner[0]);
                return;
            }
            var item = new Item { Depth = depth, Kind = kind, Element = element, Tap = tapped, Keys = { element.AutomationId, AutomationProperties.GetName(element) } };
            if (inner.All(i => i.Kind == "label" || i.Kind == "image"))
            {
                item.Text = string.Join(" | ", inner.Select(i => i.Text));
                item.Keys.AddRange(inner.SelectMany(i => i.Keys).Append(item.Text));
                items.Add(item);
                return;
            }
            item.Kind += ":";
            item.Text = AutomationProperties.GetName(element) ?? string.Empty;
            items.Add(item);
            items.AddRange(inner);
        }

        static void Content(Element element, int depth, List<Item> items)
        {
            var label = items.LastOrDefault(i => i.Kind == "label")?.Text;
            var names = new List<string> { element.AutomationId, AutomationProperties.GetName(element) };
            void Add(string kind, string text, Action tapped = null, bool disabled = false, params string[] keys)
                => items.Add(new Item { Depth = depth, Kind = kind, Text = text, Element = element, Tap = tapped, Disabled = disabled, Keys = names.Concat(keys).Append(text).ToList() });

            switch (element)
            {
                case Label l:
                    var text = l.FormattedText?.ToString() ?? l.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                        Add("label", text);
                    break;
                case Entry e:
                    Add("entry", $"{Name(element) ?? e.Placeholder}: {(string.IsNullOrEmpty(e.Text) ? $"({e.Placeholder})" : e.IsPassword ? new string('*', e.Text.Length) : e.Text)}", null, !e.IsEnabled, e.Placeholder, label);
                    break;
                case BelbevioDatePicker b:
                    Add("date", $"{Name(element) ?? b.Placeholder}: {(b.SelectedDate == null ? $"({b.Placeholder})" : b.Date.ToString(b.Format))}", null, false, b.Placeholder, label);
                    break;
                case DatePicker d:
                    Add("date", $"{Name(element) ?? label}: {d.Date.ToString(d.Format)}", null, false, label);
                    break;
                case Button b:
                    Add("button", b.Text, () => b.SendClicked(), !b.IsEnabled || b.Command?.CanExecute(b.CommandParameter) == false);
                    break;
                case ImageButton b:
                    Add("imgbtn", $"<{Source(b.Source)}> {Name(element)}", () => b.SendClicked(), !b.IsEnabled || b.Command?.CanExecute(b.CommandParameter) == false, Source(b.Source));
                    break;
                case Image i:
                    Add("image", $"<{Source(i.Source)}>", null, false, Source(i.Source));
                    break;
                case Switch s:
                    Add("switch", $"{Name(element) ?? label}: {(s.IsToggled ? "on" : "off")}", null, false, label);
                    break;
                case ActivityIndicator a:
                    if (a.IsRunning)
                        Add("busy", "(spinner)");
                    break;
                case WebView w:
                    var source = w.Source is UrlWebViewSource url ? url.Url : Regex.Replace((w.Source as HtmlWebViewSource)?.Html ?? string.Empty, "<(style|script).*?</\\1>|<[^>]*>|\\s+", " ", RegexOptions.Singleline).Trim();
                    Add("web", source.Length > 240 ? source.Substring(0, 240) + "…" : source);
                    break;
                case CarouselViewControl c:
                    Add("slide", $"{c.Position + 1} of {c.ItemsSource?.Cast<object>().Count()}");
                    if (c.Content != null)
                        Walk(c.Content, depth + 1, items);
                    break;
                case ListView list:
                    var cells = list.TemplatedItems.ToList();
                    for (var index = 0; index < cells.Count; index++)
                    {
                        var inner = new List<Item>();
                        var (cell, at) = (cells[index], index);
                        Walk(cell, depth + 1, inner);
                        if (inner.Count == 1 && inner[0].Tap != null)
                        {
                            inner[0].Kind = "row";
                            inner[0].Depth = depth;
                            items.Add(inner[0]);
                        }
                        else
                        {
                            Group(cell, "row", () => list.NotifyRowTapped(at, cell), depth, inner, items);
                        }
                    }
                    break;
                case TableView table:
                    foreach (var cell in table.Root.SelectMany(section => section))
                        Walk(cell, depth, items);
                    break;
                case TextCell t:
                    Add("cell", t.Text, () => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(t, null), !t.IsEnabled);
                    break;
                case EntryCell e:
                    Add("entry", $"{e.Label}: {(string.IsNullOrEmpty(e.Text) ? $"({e.Placeholder})" : e.Text)}", null, !e.IsEnabled, e.Label, e.Placeholder);
                    break;
                case SwitchCell s:
                    Add("switch", $"{s.Text}: {(s.On ? "on" : "off")}", null, !s.IsEnabled, s.Text);
                    break;
                case ViewCell v:
                    Walk(v.View, depth, items);
                    break;
                default:
                    // Grid children in row and column order; the items of a repeater or bindable
                    // layout as rows.
                    var children = element.LogicalChildren.AsEnumerable();
                    if (element is Grid)
                        children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c));
                    var rows = element is Infrastructure.RepeaterView || BindableLayout.GetItemsSource(element) != null;
                    foreach (var child in children.ToList())
                        Walk(child, depth, items, rows);
                    break;
            }
        }

        static string Name(Element element) => AutomationProperties.GetName(element) ?? element.AutomationId;

        static string Source(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri.ToString() ?? source?.ToString();

        /// <summary>
        /// tap, type, date or toggle on the top layer, found by text, AutomationId, automation
        /// name, placeholder, image or the label before it; "TEXT#2" takes the second match.
        /// </summary>
        string Act(string command, string arg)
        {
            if (CrossFingerprint.Current.Prompt != null || notifications.IsAsking)
                return "a device prompt is open: answer it with finger yes|no or allow yes|no";
            var items = Layers().Where(l => l.Items.Count > 0).LastOrDefault().Items ?? new List<Item>();
            var words = arg.Split(' ');
            Func<Item, bool> kind = command == "tap" ? i => i.Tap != null
                : command == "type" ? i => i.Element is Entry || i.Element is EntryCell
                : command == "date" ? i => i.Element is DatePicker
                : (Func<Item, bool>)(i => i.Element is Switch || i.Element is SwitchCell);
            var (item, value) = command == "tap" ? (Find(items, kind, arg), null)
                : command == "date" ? (Find(items, kind, string.Join(" ", words.SkipLast(1))), words.Last())
                : Split(items, kind, words, command == "toggle");
            if (item == null)
                return $"nothing to {command} for \"{arg}\"";
            if (item.Disabled)
                return $"\"{item.Text}\" is disabled";
            switch (item.Element)
            {
                case BelbevioDatePicker b:
                    b.SelectedDate = b.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case DatePicker d:
                    d.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case Entry e:
                    e.Text = value;
                    break;
                case EntryCell e:
                    e.Text = value;
                    break;
                case Switch s:
                    s.IsToggled = value == null ? !s.IsToggled : value == "on";
                    break;
                case SwitchCell s:
                    s.On = value == null ? !s.On : value == "on";
                    break;
                default:
                    item.Tap();
                    break;
            }
            return null;
        }

        /// <summary>
        /// The field named by the longest leading words, and the rest as its value (for toggle
        /// only a last word of on or off).
        /// </summary>
        static (Item, string) Split(List<Item> items, Func<Item, bool> kind, string[] words, bool toggle)
        {
            for (var exact = 1; exact >= 0; exact--)
            {
                for (var n = words.Length; n > 0; n--)
                {
                    var value = string.Join(" ", words.Skip(n));
                    if (toggle && value != string.Empty && value != "on" && value != "off")
                        continue;
                    var item = Find(items, kind, string.Join(" ", words.Take(n)), exact == 1);
                    if (item != null)
                        return (item, toggle && value == string.Empty ? null : value);
                }
            }
            return (null, null);
        }

        static Item Find(List<Item> items, Func<Item, bool> kind, string key, bool? exact = null)
        {
            var match = Regex.Match(key, "^(.+)#(\\d+)$");
            var nth = match.Success ? int.Parse(match.Groups[2].Value) : 1;
            key = match.Success ? match.Groups[1].Value : key;
            foreach (var whole in exact == null ? new[] { true, false } : new[] { exact.Value })
            {
                var found = items.Where(kind).Where(i => i.Keys.Any(k => k != null && (whole ? string.Equals(k.Trim(), key, StringComparison.OrdinalIgnoreCase) : k.Contains(key, StringComparison.OrdinalIgnoreCase)))).ToList();
                if (found.Count >= nth)
                    return found[nth - 1];
            }
            return null;
        }

        /// <summary>
        /// The hardware back button: dismisses an action sheet, fingerprint prompt, popup or open
        /// menu, else goes back from the modal page or the page stack.
        /// </summary>
        string Back()
        {
            var menu = Chain().OfType<MasterDetailPage>().LastOrDefault();
            if (Screen.ActionSheet != null)
                Screen.AnswerActionSheet(null);
            else if (CrossFingerprint.Current.Prompt != null)
                CrossFingerprint.Current.Answer(false);
            else if (notifications.IsAsking)
                return "the permission prompt waits for allow yes|no";
            else if (PopupNavigation.Instance.PopupStack.Count > 0)
                _ = PopupNavigation.Instance.PopAsync();
            else if (menu?.IsPresented == true)
                menu.IsPresented = false;
            else if (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is Page modal)
            {
                if (!modal.SendBackButtonPressed())
                    _ = Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else if (!Application.Current.MainPage.SendBackButtonPressed())
                return "at the root: the phone would leave the app";
            return null;
        }
    }
}
