// Stand-in for the phone itself (the start): the screen as plain text ("show"), one line per element —
// the page, the visible named elements and texts, lists with their items through their templates,
// open popups and context menus, the application bar.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public sealed partial class Phone
    {
        /// <summary>Prints the screen.</summary>
        public void Show()
        {
            var page = Page;
            if (page == null) { Output.WriteLine("page: (none)"); return; }
            Output.WriteLine("page: " + page.GetType().Name + " " + PhoneApplicationFrame.Current?.NavigationService_Source());
            Element(page, 1);
            foreach (var p in Popup.OpenPopups) { Output.WriteLine("popup:"); Element(p, 1); }
            foreach (var m in ContextMenu.OpenMenus) ShowMenu(m);
            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                foreach (var b in bar.Buttons.OfType<ApplicationBarMenuItem>()) Output.WriteLine("appbar button: " + b.Text + (b.IsEnabled ? "" : " (disabled)"));
                if (bar.IsMenuEnabled) foreach (var b in bar.MenuItems.OfType<ApplicationBarMenuItem>()) Output.WriteLine("appbar menu: " + b.Text + (b.IsEnabled ? "" : " (disabled)"));
            }
        }

        void ShowMenus() { foreach (var m in ContextMenu.OpenMenus) ShowMenu(m); }

        void ShowMenu(ContextMenu m)
        {
            Output.WriteLine("context menu: " + string.Join(" | ", Descendants(m).OfType<MenuItem>().Where(i => i.Visibility == Visibility.Visible).Select(i => Text(i.Header))));
        }

        /// <summary>Prints what this element shows and walks on into what it holds.</summary>
        void Element(UIElement e, int depth)
        {
            int n = VisualTreeHelper.GetChildrenCount(e);
            for (int i = 0; i < n; i++)
            {
                if (!(VisualTreeHelper.GetChild(e, i) is UIElement c) || Hidden(c)) continue;
                if (c is PivotItem pi && ItemsControl.ItemsControlFromItemContainer(pi) is Pivot pv && pv.ItemContainerGenerator.ContainerFromIndex(pv.SelectedIndex) != pi) continue;
                if (c is ItemsPresenter || e is ItemsControl owner && !(e is Pivot) && ItemsControl.ItemsControlFromItemContainer(c) == owner) continue;
                if (!Line(c, depth)) Element(c, depth);
                else if (c is PivotItem || c is PanoramaItem) Element(c, depth + 1);
            }
        }

        /// <summary>Not seen: collapsed or fully transparent.</summary>
        static bool Hidden(UIElement c) => c.Visibility == Visibility.Collapsed || c.Opacity == 0;

        /// <summary>One line for an element that shows something; true when its content is already told
        /// (buttons, text boxes, lists) or when it is a section walked by the caller.</summary>
        bool Line(UIElement c, int depth)
        {
            string pad = new string(' ', depth * 2);
            string name = (c as FrameworkElement)?.Name;
            string label = string.IsNullOrEmpty(name) ? "" : name + " ";
            switch (c)
            {
                case Pivot pv:
                    Output.WriteLine(pad + label + "pivot" + (Text(pv.Title) is string title && title.Length > 0 ? " " + title : "") + ": " + string.Join(" | ", Enumerable.Range(0, pv.Items.Count).Select(i =>
                        (i == pv.SelectedIndex ? "*" : "") + Text((pv.ItemContainerGenerator.ContainerFromIndex(i) as PivotItem)?.Header ?? pv.Items[i]))));
                    Element(pv, depth + 1);
                    return true;
                case PivotItem pi:
                    Output.WriteLine(pad + label + "pivot item " + Text(pi.Header));
                    return true;
                case PanoramaItem pa:
                    Output.WriteLine(pad + label + "panorama item " + Text(pa.Header));
                    return true;
                case TextBox tb:
                    Output.WriteLine(pad + label + "textbox \"" + OneLine(tb.Text) + "\"" + (tb.IsEnabled ? "" : " (disabled)"));
                    return true;
                case PasswordBox pb:
                    Output.WriteLine(pad + label + "password \"" + new string('*', pb.Password.Length) + "\"" + (pb.IsEnabled ? "" : " (disabled)"));
                    return true;
                case ToggleSwitch ts:
                    Output.WriteLine(pad + label + "switch " + Text(ts.Header) + " " + (ts.IsChecked == true ? "on" : "off"));
                    return true;
                case ToggleButton tgb:
                    Output.WriteLine(pad + label + "check \"" + ElementText(tgb) + "\" " + (tgb.IsChecked == true ? "on" : "off"));
                    return true;
                case ButtonBase b:
                    Output.WriteLine(pad + label + "button \"" + ElementText(b) + "\"" + (ElementText(b).Length == 0 && b.Tag != null ? " tag " + Text(b.Tag) : "") + (b.IsEnabled ? "" : " (disabled)"));
                    return true;
                case ListPicker lp:
                    Output.WriteLine(pad + label + "picker " + Text(lp.Header) + ": " + string.Join(" | ", Items(lp).Select((t, i) => (i == lp.SelectedIndex ? "*" : "") + t)));
                    return true;
                case ItemsControl ic when !(ic is MenuBase):
                    var items = Items(ic);
                    double offset = Descendants(ic).OfType<ScrollViewer>().FirstOrDefault()?.VerticalOffset ?? 0;
                    Output.WriteLine(pad + label + "list (" + items.Length + " items)" + (ic is Selector s && s.SelectedIndex >= 0 ? " selected " + s.SelectedIndex : "")
                        + (offset > 0 ? " offset " + offset : ""));
                    for (int i = 0; i < items.Length; i++) Output.WriteLine(pad + "  [" + i + "] " + items[i]);
                    Element(ic, depth + 1);   // what its template shows besides the items
                    return true;
                case TextBlock t:
                    if (t.Text.Length > 0 || label.Length > 0) Output.WriteLine(pad + label + "text \"" + OneLine(t.Text) + "\"");
                    return true;
                case RichTextBox r:
                    Output.WriteLine(pad + label + "text \"" + OneLine(RichText(r)) + "\"");
                    return true;
                case ProgressBar p:
                    Output.WriteLine(pad + label + "progress" + (p.IsIndeterminate ? " (working)" : " " + p.Value));
                    return true;
                case Image img when label.Length > 0:
                    Output.WriteLine(pad + label + "image " + ImageName(img) + Moved(img));
                    return true;
                case ScrollViewer:
                    return false;
                case Control ctl when label.Length > 0 && !(ctl is UserControl):
                    Output.WriteLine(pad + label + ctl.GetType().Name + (ElementText(ctl) is string s2 && s2.Length > 0 ? " \"" + s2 + "\"" : ""));
                    return true;
            }
            return false;
        }

        /// <summary>Each item as the texts its container shows (its TextBlocks through the item template), joined by " | ".</summary>
        static string[] Items(ItemsControl ic)
        {
            var list = new string[ic.Items.Count];
            for (int i = 0; i < list.Length; i++)
            {
                var container = ic.ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                string t = container == null ? "" : ElementText(container);
                list[i] = t.Length > 0 ? t : container == null ? Text(ic.Items[i]) : Untitled(container);
            }
            return list;
        }

        /// <summary>An item without text: the tag of its button, else its picture.</summary>
        static string Untitled(UIElement container)
        {
            var all = new[] { container }.Concat(Visible(container)).OfType<FrameworkElement>().ToList();
            if (all.FirstOrDefault(e => e is ButtonBase && e.Tag != null) is FrameworkElement b) return "tag " + Text(b.Tag);
            if (all.OfType<Image>().FirstOrDefault(x => x.Source != null) is Image img) return "image " + ImageName(img);
            return "";
        }

        /// <summary>The element's render transform as scale and offset, where it is not the identity.</summary>
        static string Moved(UIElement e)
        {
            if (e.RenderTransform == null) return "";
            Point o = e.RenderTransform.Transform(new Point(0, 0)), u = e.RenderTransform.Transform(new Point(1, 1));
            double sx = Math.Round(u.X - o.X, 2), sy = Math.Round(u.Y - o.Y, 2);
            return sx == 1 && sy == 1 && o.X == 0 && o.Y == 0 ? "" : FormattableString.Invariant($" scale {sx},{sy} offset {Math.Round(o.X, 2)},{Math.Round(o.Y, 2)}");
        }

        static string ImageName(Image img) => img.Source is System.Windows.Media.Imaging.BitmapImage bi ? bi.UriSource?.OriginalString : img.Source?.GetType().Name;

        /// <summary>The visible texts inside an element (TextBlocks, text boxes, rich text), joined by " | ".</summary>
        static string ElementText(UIElement e)
        {
            var parts = new[] { e }.Concat(Visible(e)).Select(x => x switch
            {
                TextBlock t => t.Text,
                TextBox tb => tb.Text,
                RichTextBox r => RichText(r),
                _ => null,
            }).Where(s => !string.IsNullOrWhiteSpace(s)).Select(OneLine);
            string joined = string.Join(" | ", parts);
            if (joined.Length == 0 && e is ContentControl cc && cc.Content is string s) joined = s;
            return joined;
        }

        static string RichText(RichTextBox r)
        {
            var sb = new StringBuilder();
            foreach (var b in r.Blocks) if (b is Paragraph p) Inlines(p.Inlines, sb);
            return sb.ToString();
        }

        static void Inlines(InlineCollection inlines, StringBuilder sb)
        {
            foreach (var i in inlines)
                switch (i)
                {
                    case Run run: sb.Append(run.Text); break;
                    case LineBreak: sb.Append('\n'); break;
                    case Span span: Inlines(span.Inlines, sb); break;
                    case InlineUIContainer ui when ui.Child != null: sb.Append(ElementText(ui.Child)); break;
                }
        }

        /// <summary>A header, title or item as text.</summary>
        static string Text(object o) => o switch
        {
            null => "",
            string s => OneLine(s),
            UIElement e => ElementText(e),
            _ => OneLine(o.ToString()),
        };
    }

    static class FrameExtensions
    {
        /// <summary>The page address the frame shows.</summary>
        public static string NavigationService_Source(this PhoneApplicationFrame frame) => (frame?.Content as Page)?.NavigationService?.Source?.OriginalString ?? "";
    }

    /// <summary>Writes to the host's output and, while a command runs, into that command's capture.</summary>
    sealed class TeeWriter : TextWriter
    {
        readonly TextWriter inner;
        public TextWriter Capture;
        public TeeWriter(TextWriter inner) { this.inner = inner; }
        public override Encoding Encoding => Encoding.UTF8;
        public override void Write(char value) { inner.Write(value); Capture?.Write(value); }
        public override void Write(string value) { inner.Write(value); Capture?.Write(value); }
        public override void WriteLine(string value) { inner.WriteLine(value); Capture?.WriteLine(value); inner.Flush(); }
    }
}
