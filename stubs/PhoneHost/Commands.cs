// Stand-in for the phone itself (the start): the typed commands — the touch screen, keys and sensors —
// each run on the UI thread, followed by the queued work until the app is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public sealed partial class Phone
    {
        /// <summary>The commands, for help lines.</summary>
        public const string Help = "show | tap NAME|TEXT | type NAME TEXT | select NAME INDEX | hold NAME [INDEX] | menu HEADER | pinch NAME RATIO | drag NAME DX DY | pull NAME top|bottom"
            + " | scroll NAME OFFSET | key NAME KEY | back | photo PATH | position LAT LON | tiles | tile N | quit";

        /// <summary>Runs one command line and returns what it printed (also written to Output).</summary>
        public string Do(string line)
        {
            var sink = new StringWriter();
            var tee = Output as TeeWriter;
            if (tee != null) tee.Capture = sink;
            try { Run(line); }
            finally { if (tee != null) tee.Capture = null; }
            return sink.ToString();
        }

        void Run(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            string verb = First(line, out string rest).ToLowerInvariant();
            try
            {
                if (verb == "tile") { OpenTile(Int(rest)); return; }
                bool wait = true;
                OnUiThreadOrThrow(() => wait = Command(verb, rest));
                if (wait) RunUntilIdle();
            }
            catch (CommandError e) { Output.WriteLine("error: " + e.Message); }
        }

        /// <summary>Runs the action on the UI thread; a CommandError (the host's own) is thrown here, anything
        /// else the app throws is unhandled on the UI thread (Application.UnhandledException, then the app ends).</summary>
        void OnUiThreadOrThrow(Action a)
        {
            CommandError failed = null;
            Deployment.Current.Dispatcher.BeginInvoke(() => { try { a(); } catch (CommandError e) { failed = e; } });
            RunQueued();
            if (failed != null) throw failed;
        }

        static int Int(string s) => int.TryParse(s, out int v) ? v : throw new CommandError("not a number: " + s);
        static double Num(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : throw new CommandError("not a number: " + s);

        /// <summary>One command on the UI thread; false when there is nothing to wait for.</summary>
        bool Command(string verb, string rest)
        {
            switch (verb)
            {
                case "show": Show(); return false;
                case "tap": Tap(rest); return true;
                case "type":
                {
                    string name = First(rest, out string text);
                    var box = Named(name) as Control;
                    if (!(box is TextBox) && !(box is PasswordBox)) throw new CommandError("no text box " + name);
                    PhoneInput.Type(box, text);
                    return true;
                }
                case "select":
                {
                    string name = First(rest, out string index);
                    if (!(Named(name) is Selector s)) throw new CommandError("no list " + name);
                    // This sets SelectedIndex directly rather than tapping the item the way a
                    // finger would. It therefore needs no container on screen and can select an
                    // item that is scrolled out of view.
                    s.SelectedIndex = Int(index);
                    return true;
                }
                case "hold":
                {
                    string name = First(rest, out string index);
                    if (index.Length == 0) PhoneInput.Hold(Named(name) as UIElement ?? throw new CommandError("no element " + name));
                    else
                    {
                        var list = Named(name) as ItemsControl ?? throw new CommandError("no list " + name);
                        var item = list.ItemContainerGenerator.ContainerFromIndex(Int(index)) as UIElement ?? throw new CommandError("no item " + index + " in " + name);
                        // A real hold lands wherever the finger is. Here it always goes to the
                        // innermost first child under the item's context-menu owner, so that it
                        // bubbles through that owner.
                        PhoneInput.Hold(HoldTarget(item));
                    }
                    ShowMenus();
                    return true;
                }
                case "menu":
                {
                    var mi = ContextMenu.OpenMenus.SelectMany(m => Visible(m)).OfType<MenuItem>().FirstOrDefault(m => Text(m.Header) == rest)
                        ?? throw new CommandError("no open menu item " + rest);
                    PhoneInput.Tap(mi);
                    return true;
                }
                case "pinch":
                {
                    string name = First(rest, out string ratio);
                    PhoneInput.Pinch(Named(name) as UIElement ?? throw new CommandError("no element " + name), Num(ratio));
                    return true;
                }
                case "drag":
                {
                    string name = First(rest, out string by);
                    string dx = First(by, out string dy);
                    PhoneInput.Drag(Named(name) as UIElement ?? throw new CommandError("no element " + name), Num(dx), Num(dy));
                    return true;
                }
                case "pull":
                {
                    string name = First(rest, out string edge);
                    var list = Named(name) as Control ?? throw new CommandError("no list " + name);
                    PhoneInput.Pull(list, edge.Equals("top", StringComparison.OrdinalIgnoreCase));
                    return true;
                }
                case "scroll":
                {
                    string name = First(rest, out string offset);
                    var e = Named(name) as UIElement;
                    var sv = e as ScrollViewer ?? Descendants(e).OfType<ScrollViewer>().FirstOrDefault() ?? throw new CommandError("nothing scrolls in " + name);
                    // The offset is set in one step, with no drag or flick, so no manipulation
                    // events run before the content moves.
                    sv.ScrollToVerticalOffset(Num(offset));
                    return true;
                }
                case "key":
                {
                    string name = First(rest, out string key);
                    var e = Named(name) as UIElement ?? throw new CommandError("no element " + name);
                    PhoneInput.Key(e, Enum.TryParse(key, true, out Key k) ? k : throw new CommandError("no key " + key));
                    return true;
                }
                case "back":
                    PhoneDevice.PressBack();
                    if (Exited) Output.WriteLine("exit: the app closed");
                    return true;
                case "photo":
                    if (!PhoneDevice.ChooserPending) throw new CommandError("no photo chooser is open");
                    PhoneDevice.CompleteChooser(rest.Length == 0 ? null : rest);
                    return true;
                case "position":
                {
                    string lat = First(rest, out string lon);
                    PhoneDevice.SetPosition(Num(lat), Num(lon));
                    return true;
                }
                case "quit":
                    PhoneDevice.Close();
                    IsolatedStorageSettingsSave();
                    Output.WriteLine("exit: the app closed");
                    return true;
                case "tiles":
                    foreach (var (t, i) in ShellTile.ActiveTiles.Select((t, i) => (t, i)))
                        Output.WriteLine("tile " + i + ": " + t.Data?.Title + " " + t.NavigationUri.OriginalString);
                    return false;
                case "help": Output.WriteLine(Help); return false;
                default: throw new CommandError("unknown command " + verb + " (" + Help + ")");
            }
        }

        /// <summary>A tap on a Start screen tile: the running app closes, and the app starts again at the tile's
        /// page (tile 0, the app's own tile: the default page).</summary>
        void OpenTile(int index)
        {
            var tile = ShellTile.ActiveTiles.ElementAtOrDefault(index) ?? throw new CommandError("no tile " + index);
            string uri = index == 0 ? null : tile.NavigationUri.OriginalString;
            if (!Exited) OnUiThreadOrThrow(() => { PhoneDevice.Close(); IsolatedStorageSettingsSave(); });
            Start(uri);
        }

        static void IsolatedStorageSettingsSave() => System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();

        static string First(string s, out string rest)
        {
            s = s.Trim();
            int sp = s.IndexOf(' ');
            rest = sp < 0 ? "" : s.Substring(sp + 1).Trim();
            return sp < 0 ? s : s.Substring(0, sp);
        }

        // ------------------------------------------------------------------ finding things on the screen

        /// <summary>What the screen shows: the page, then open popups and context menus.</summary>
        IEnumerable<UIElement> Roots()
        {
            if (Page != null) yield return Page;
            foreach (var p in Popup.OpenPopups) yield return p;
        }

        /// <summary>An element by x:Name: the page's names first, then any named element on the screen (templates too).</summary>
        object Named(string name)
        {
            if (Page?.FindName(name) is object o) return o;
            return Roots().SelectMany(r => Descendants(r)).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name)
                ?? throw new CommandError("nothing named " + name + " on " + Page?.GetType().Name);
        }

        static IEnumerable<UIElement> Descendants(UIElement root)
        {
            if (root == null) yield break;
            int n = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < n; i++)
            {
                if (!(VisualTreeHelper.GetChild(root, i) is UIElement c)) continue;
                yield return c;
                foreach (var d in Descendants(c)) yield return d;
            }
        }

        /// <summary>The visible part of the tree: collapsed elements and pivot items not selected are skipped.</summary>
        static IEnumerable<UIElement> Visible(UIElement root)
        {
            int n = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < n; i++)
            {
                if (!(VisualTreeHelper.GetChild(root, i) is UIElement c) || Hidden(c)) continue;
                if (c is PivotItem pi && ItemsControl.ItemsControlFromItemContainer(pi) is Pivot pv && pv.SelectedItem != pi
                    && pv.ItemContainerGenerator.ContainerFromIndex(pv.SelectedIndex) != pi) continue;
                yield return c;
                foreach (var d in Visible(c)) yield return d;
            }
        }

        /// <summary>tap NAME|TEXT: a named element; an app-bar button or menu item by text; an open context menu item;
        /// a button, list item, pivot header or text on the screen by its text (exact, then containing).</summary>
        void Tap(string what)
        {
            var menuItem = ContextMenu.OpenMenus.SelectMany(m => Visible(m)).OfType<MenuItem>().FirstOrDefault(m => Text(m.Header) == what);
            if (menuItem != null) { PhoneInput.Tap(menuItem); return; }
            if (Page?.FindName(what) is UIElement named) { PhoneInput.Tap(named); return; }
            var bar = Page?.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                var item = bar.Buttons.OfType<ApplicationBarMenuItem>().Concat(bar.IsMenuEnabled ? bar.MenuItems.OfType<ApplicationBarMenuItem>() : new ApplicationBarMenuItem[0])
                    .FirstOrDefault(b => b.Text == what);
                if (item != null) { PhoneInput.Click(item); return; }
            }
            var visible = Roots().SelectMany(r => Visible(r)).ToList();
            // a pivot's headers are on screen above its items
            visible.AddRange(visible.OfType<Pivot>().ToList().SelectMany(pv => Enumerable.Range(0, pv.Items.Count)
                .Select(i => (pv.ItemContainerGenerator.ContainerFromIndex(i) as PivotItem)?.Header).OfType<UIElement>().SelectMany(h => new[] { h }.Concat(Visible(h)))));
            var links = visible.OfType<RichTextBox>().SelectMany(r => r.Blocks.OfType<Paragraph>().SelectMany(p => Links(p.Inlines))).ToList();
            var link = links.FirstOrDefault(l => LinkText(l) == what) ?? links.FirstOrDefault(l => LinkText(l).Contains(what));
            if (link != null) { PhoneInput.Click(link); return; }
            // A finger hits one point, but this finds the target by name or text across the whole
            // visible tree. The first match in tree order wins, even where another element would
            // lie on top of it.
            var hit = visible.OfType<FrameworkElement>().FirstOrDefault(e => e.Name == what)
                ?? visible.FirstOrDefault(e => Tappable(e) && ElementText(e) == what)
                ?? visible.FirstOrDefault(e => e is TextBlock t && t.Text == what)
                ?? visible.FirstOrDefault(e => e is ButtonBase b && b.Tag is string tag && tag == what)
                ?? visible.FirstOrDefault(e => Tappable(e) && ElementText(e).Contains(what))
                ?? visible.FirstOrDefault(e => e is TextBlock t && t.Text.Contains(what))
                ?? throw new CommandError("nothing to tap: " + what);
            PhoneInput.Tap(hit);
        }

        static IEnumerable<Hyperlink> Links(InlineCollection inlines)
        {
            foreach (var i in inlines)
            {
                if (i is Hyperlink h) yield return h;
                else if (i is Span span) foreach (var l in Links(span.Inlines)) yield return l;
            }
        }

        static string LinkText(Hyperlink h)
        {
            var sb = new System.Text.StringBuilder();
            Inlines(h.Inlines, sb);
            return sb.ToString();
        }

        static bool Tappable(UIElement e) => e is ButtonBase || e is ListBoxItem || e is ListPickerItem || e is MenuItem || e is ToggleSwitch;

        /// <summary>Hold lands on the innermost element of the item, so it bubbles through the template's ContextMenu owner.</summary>
        static UIElement HoldTarget(UIElement item)
        {
            var owner = new[] { item }.Concat(Descendants(item)).FirstOrDefault(e => ContextMenuService.GetContextMenu(e) != null) ?? item;
            var e2 = owner;
            while (VisualTreeHelper.GetChildrenCount(e2) > 0 && VisualTreeHelper.GetChild(e2, 0) is UIElement c) e2 = c;
            return e2;
        }
    }

    /// <summary>A command the host cannot carry out (no such element, a wrong number...): printed, the app goes on.</summary>
    sealed class CommandError : Exception
    {
        public CommandError(string message) : base(message) { }
    }
}
