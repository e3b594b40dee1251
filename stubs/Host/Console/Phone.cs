// Stand-in for the phone's screen and touch: prints what is on screen (the page on top, popups
// above it, an open action sheet or device prompt above all) and carries out the console's
// commands on the main loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
        public const string Commands = "show | tap TEXT | type FIELD TEXT | date FIELD yyyy-MM-dd | toggle TEXT | back | menu | finger yes|no | allow yes|no | network on|off | wait SECONDS | quit";

        readonly MainLoop loop;

        readonly HostNotifications notifications;

        public Phone(MainLoop loop, HostNotifications notifications)
        {
            this.loop = loop;
            this.notifications = notifications;
        }

        // One line of the screen: its kind and text, the names it is found by, what a tap does.
        class Item
        {
            public int Depth;
            public string Kind, Text;
            public List<string> Keys = new List<string>();
            public Element Element;
            public Action Tap;
            public bool Disabled;
        }

        // Until the loop has run no work for 1.2 s (at most 10 s): longer pauses need "wait".
        public void Settle()
        {
            var start = Environment.TickCount64;
            do
            {
                Thread.Sleep(50);
            }
            while (Environment.TickCount64 - loop.LastWork < 1200 && Environment.TickCount64 - start < 10000);
        }

        public string Show() => Run(() =>
        {
            var text = new StringBuilder();
            foreach (var (title, items) in Layers())
            {
                text.AppendLine($"== {title} ==");
                foreach (var item in items)
                    text.AppendLine($"{new string(' ', 2 * item.Depth + 2)}{item.Kind,-7} {item.Text?.Replace("\n", " / ")}{(item.Disabled ? " [disabled]" : "")}");
            }
            return text.ToString();
        });

        // Runs one command, lets the loop settle and gives what it said followed by the screen.
        public string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            var (command, yes) = (parts[0], arg == "yes" || arg == "on");
            string said = null;
            if (command == "wait")
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture)));
            else if (command == "finger")
                said = Run(() => CrossFingerprint.Current.Answer(yes) ? null : "no fingerprint prompt is open");
            else if (command == "allow")
                Run(() => notifications.Answer(yes));
            else if (command == "network")
                Run(() => Connectivity.Switch(yes));
            else if (command == "menu" || command == "back")
                said = Run(command == "menu" ? (Func<string>)Menu : Back);
            else if (command == "tap" || command == "type" || command == "date" || command == "toggle")
                said = Run(() => Act(command, arg));
            else if (command != "show" && command != "")
                said = "commands: " + Commands;
            Settle();
            return (said == null ? string.Empty : $"({said})\n") + Show();
        }

        T Run<T>(Func<T> function) => loop.InvokeAsync(function).GetAwaiter().GetResult();

        void Run(Action action) => loop.InvokeAsync(action).GetAwaiter().GetResult();

        // The top modal page or the main page, through navigation pages to their current page and
        // master-detail pages to their master (while presented) or detail.
        static List<Page> Chain()
        {
            var modals = Application.Current?.MainPage?.Navigation.ModalStack;
            var chain = new List<Page>();
            for (var page = modals?.Count > 0 ? modals.Last() : Application.Current?.MainPage; page != null;
                page = (page as NavigationPage)?.CurrentPage ?? (page is MasterDetailPage md ? (md.IsPresented ? md.Master : md.Detail) : null))
                chain.Add(page);
            return chain;
        }

        // What is on screen, the bottom layer first: page, popups, action sheet or device prompt.
        List<(string Title, List<Item> Items)> Layers()
        {
            var layers = new List<(string, List<Item>)>();
            var chain = Chain();
            if (chain.LastOrDefault() is Page page)
            {
                var name = page.Parent is MasterDetailPage owner && owner.Master == page ? owner.GetType().Name + " menu" : page.GetType().Name;
                var title = NavigationPage.GetTitleView(page) is Label titleView ? titleView.Text : page.Title;
                var back = page.Parent is NavigationPage stack && stack.Navigation.NavigationStack.Count > 1 ? " [< back]" : "";
                layers.Add(($"{name}{(string.IsNullOrEmpty(title) ? "" : $" \"{title}\"")}{back}{(chain.Any(p => p is MasterDetailPage) ? " [menu]" : "")}", Walk(page)));
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                layers.Add(($"popup {popup.GetType().Name}", Walk(popup)));
            var sheet = Screen.ActionSheet;
            if (sheet != null)
            {
                var buttons = (sheet.Buttons ?? new string[0]).Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null);
                layers.Add(($"action sheet \"{sheet.Title}\"", buttons.Select(b => new Item { Kind = "button", Text = b, Keys = { b }, Tap = () => Screen.AnswerActionSheet(b) }).ToList()));
            }
            if (CrossFingerprint.Current.Prompt != null)
                layers.Add(($"fingerprint prompt \"{CrossFingerprint.Current.Prompt.Reason}\" (finger yes|no)", new List<Item>()));
            if (notifications.IsAsking)
                layers.Add(("notification permission prompt \"Allow BELBEVIO to send you notifications?\" (allow yes|no)", new List<Item>()));
            return layers;
        }

        static List<Item> Walk(Element element)
        {
            var items = new List<Item>();
            Content(element, 0, items);
            return items;
        }

        // The lines of an element not hidden, transparent or scaled to nothing.
        static void Walk(Element element, int depth, List<Item> items, bool row = false)
        {
            // Unlike on a phone, a view with zero opacity is left off the screen here and cannot
            // be tapped, and InputTransparent is never checked, so a view that would let touches
            // pass through still takes taps.
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0 || visual.Scale <= 0))
                return;
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap == null && !row)
            {
                Content(element, depth, items);
                return;
            }
            var inner = new List<Item>();
            Content(element, depth + 1, inner);
            Group(element, tap != null ? "tap" : "row", tap == null ? null : () => tap.SendTapped((View)element), depth, inner, items);
        }

        // A row or tappable area: one line when it holds only texts and images, else its own line
        // with its content below; a row of one element is that element.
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
            items.Add(item);
            if (inner.All(i => i.Kind == "label" || i.Kind == "image"))
            {
                item.Text = string.Join(" | ", inner.Select(i => i.Text));
                item.Keys.AddRange(inner.SelectMany(i => i.Keys).Append(item.Text));
                return;
            }
            item.Kind += ":";
            item.Text = AutomationProperties.GetName(element);
            items.AddRange(inner);
        }

        static void Content(Element element, int depth, List<Item> items)
        {
            // An entry or date is also found by the label before it.
            var label = items.LastOrDefault(i => i.Kind == "label")?.Text;
            var name = AutomationProperties.GetName(element) ?? element.AutomationId;
            void Add(string kind, string text, Action tapped = null, bool disabled = false, params string[] keys)
                => items.Add(new Item { Depth = depth, Kind = kind, Text = text, Element = element, Tap = tapped, Disabled = disabled, Keys = keys.Append(element.AutomationId).Append(name).Append(text).ToList() });
            string Value(string text, string placeholder, bool password = false)
                => string.IsNullOrEmpty(text) ? $"({placeholder})" : password ? new string('*', text.Length) : text;

            switch (element)
            {
                case Label l:
                    if (!string.IsNullOrWhiteSpace(l.FormattedText?.ToString() ?? l.Text))
                        Add("label", l.FormattedText?.ToString() ?? l.Text);
                    break;
                case Entry e:
                    Add("entry", $"{name ?? e.Placeholder}: {Value(e.Text, e.Placeholder, e.IsPassword)}", null, !e.IsEnabled, e.Placeholder, label);
                    break;
                case BelbevioDatePicker b:
                    Add("date", $"{name ?? b.Placeholder}: {Value(b.SelectedDate?.ToString(b.Format), b.Placeholder)}", null, !b.IsEnabled, b.Placeholder, label);
                    break;
                case Button b:
                    Add("button", b.Text, b.SendClicked, Off(b, b.Command, b.CommandParameter));
                    break;
                case ImageButton b:
                    Add("imgbtn", $"<{Source(b.Source)}> {name}", b.SendClicked, Off(b, b.Command, b.CommandParameter), Source(b.Source));
                    break;
                case Image i:
                    Add("image", $"<{Source(i.Source)}>", null, false, Source(i.Source));
                    break;
                case ActivityIndicator a:
                    if (a.IsRunning)
                        Add("busy", "(spinner)");
                    break;
                case WebView w:
                    var shown = w.Source is UrlWebViewSource url ? url.Url : Regex.Replace((w.Source as HtmlWebViewSource)?.Html ?? "", "<(style|script).*?</\\1>|<[^>]*>|\\s+", " ", RegexOptions.Singleline).Trim();
                    Add("web", shown.Length > 240 ? shown.Substring(0, 240) + "…" : shown);
                    break;
                case CarouselViewControl c:
                    Add("slide", $"{c.Position + 1} of {c.ItemsSource?.Cast<object>().Count()}");
                    if (c.Content != null)
                        Walk(c.Content, depth + 1, items);
                    break;
                case ListView list:
                    foreach (var (cell, at) in list.TemplatedItems.Select((cell, at) => (cell, at)).ToList())
                    {
                        // A tap on a row runs the tappable area in it, else selects the row.
                        var inner = new List<Item>();
                        Walk(cell, depth + 1, inner);
                        Group(cell, "row", inner.Any(i => i.Tap != null) ? null : () => list.NotifyRowTapped(at, cell), depth, inner, items);
                    }
                    break;
                case TableView table:
                    foreach (var cell in table.Root.SelectMany(section => section))
                        Walk(cell, depth, items);
                    break;
                case TextCell t:
                    Add("cell", t.Text, () => t.Command?.Execute(t.CommandParameter), !t.IsEnabled);
                    break;
                case EntryCell e:
                    Add("entry", $"{e.Label}: {Value(e.Text, e.Placeholder)}", null, !e.IsEnabled, e.Label, e.Placeholder);
                    break;
                case SwitchCell s:
                    Add("switch", $"{s.Text}: {(s.On ? "on" : "off")}", null, !s.IsEnabled, s.Text);
                    break;
                case ViewCell v:
                    Walk(v.View, depth, items);
                    break;
                default:
                    // Grid children in row and column order; the items of a bindable layout (a
                    // repeater's too) as rows.
                    var children = element.LogicalChildren.AsEnumerable();
                    if (element is Grid)
                        children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c));
                    var rows = BindableLayout.GetItemsSource(element) != null;
                    foreach (var child in children.ToList())
                        Walk(child, depth, items, rows);
                    break;
            }
        }

        static string Source(ImageSource source) => (source as FileImageSource)?.File ?? source?.ToString();

        static bool Off(VisualElement view, System.Windows.Input.ICommand command, object parameter) => !view.IsEnabled || command?.CanExecute(parameter) == false;

        // tap, type, date or toggle on the top layer, found by text, AutomationId, automation name,
        // placeholder, image or the label before it ("TEXT#2": the second match).
        string Act(string command, string arg)
        {
            if (CrossFingerprint.Current.Prompt != null || notifications.IsAsking)
                return "answer the prompt first";
            var items = Layers().LastOrDefault(l => l.Items.Count > 0).Items ?? new List<Item>();
            Func<Item, bool> kind = command == "tap" ? i => i.Tap != null
                : command == "type" ? i => i.Element is Entry || i.Element is EntryCell
                : command == "date" ? i => i.Element is DatePicker
                : (Func<Item, bool>)(i => i.Element is SwitchCell);
            var words = arg.Split(' ');
            var (item, value) = command == "type" ? Field(items, kind, words)
                : command == "date" ? (Find(items, kind, string.Join(" ", words.SkipLast(1))), words.Last())
                : (Find(items, kind, arg), null);
            if (item == null)
                return $"nothing to {command} for \"{arg}\"";
            if (item.Disabled)
                return $"\"{item.Text}\" is disabled";
            switch (item.Element)
            {
                case BelbevioDatePicker b:
                    // Unlike the phone's dialog, which offers only dates between MinimumDate and
                    // MaximumDate, any parsed date is written here. SelectedDate receives the
                    // parsed value as given, even where DatePicker clamps Date to that range.
                    b.SelectedDate = b.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case Entry e:
                    // The whole text is set in one step, so TextChanged fires once and Focused,
                    // Unfocused and Completed are never raised, unlike typing on a phone.
                    // IsReadOnly is not checked, so a read-only entry still takes text.
                    e.Text = value;
                    break;
                case EntryCell e:
                    e.Text = value;
                    break;
                case SwitchCell s:
                    s.On = !s.On;
                    break;
                default:
                    item.Tap();
                    break;
            }
            return null;
        }

        // The field named by the most leading words (whole names first), the rest as its value.
        static (Item, string) Field(List<Item> items, Func<Item, bool> kind, string[] words)
        {
            foreach (var whole in new[] { true, false })
            {
                for (var n = words.Length; n > 0; n--)
                {
                    if (Find(items, kind, string.Join(" ", words.Take(n)), whole) is Item item)
                        return (item, string.Join(" ", words.Skip(n)));
                }
            }
            return (null, null);
        }

        static Item Find(List<Item> items, Func<Item, bool> kind, string key, bool? whole = null)
        {
            var match = Regex.Match(key, "^(.+)#(\\d+)$");
            var nth = match.Success ? int.Parse(match.Groups[2].Value) : 1;
            key = match.Success ? match.Groups[1].Value : key;
            foreach (var exact in whole == null ? new[] { true, false } : new[] { whole.Value })
            {
                var found = items.Where(kind).Where(i => i.Keys.Any(k => k != null && (exact ? k.Trim().Equals(key, StringComparison.OrdinalIgnoreCase) : k.Contains(key, StringComparison.OrdinalIgnoreCase)))).ToList();
                if (found.Count >= nth)
                    return found[nth - 1];
            }
            return null;
        }

        string Menu()
        {
            if (!(Chain().LastOrDefault(p => p is MasterDetailPage) is MasterDetailPage menu))
                return "no menu on this screen";
            menu.IsPresented = true;
            return null;
        }

        // The hardware back button: closes an action sheet, fingerprint prompt, popup or the menu,
        // else goes back from the modal page or the page stack.
        string Back()
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (Screen.ActionSheet != null)
                Screen.AnswerActionSheet(null);
            else if (CrossFingerprint.Current.Prompt != null)
                CrossFingerprint.Current.Answer(false);
            else if (notifications.IsAsking)
                return "the permission prompt waits for allow yes|no";
            else if (PopupNavigation.Instance.PopupStack.Count > 0)
                _ = PopupNavigation.Instance.PopAsync();
            else if (Chain().LastOrDefault(p => p is MasterDetailPage) is MasterDetailPage menu && menu.IsPresented)
                menu.IsPresented = false;
            else if (navigation.ModalStack.Count > 0)
            {
                if (!navigation.ModalStack.Last().SendBackButtonPressed())
                    _ = navigation.PopModalAsync();
            }
            else if (!Application.Current.MainPage.SendBackButtonPressed())
                return "at the root: the phone would leave the app";
            return null;
        }
    }
}
