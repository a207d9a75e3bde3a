// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows.Documents): rich text elements kept
// as plain objects (paragraphs, runs, hyperlinks that can be clicked by the host).
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public FontStyle FontStyle { get; set; }
        public string Name { get; set; }
    }

    public abstract class Inline : TextElement
    {
        public TextDecorationCollection TextDecorations { get; set; }
        internal abstract string PlainText { get; }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public Run() { }
        public string Text { get; set; } = "";
        internal override string PlainText => Text ?? "";
    }

    public sealed class LineBreak : Inline { internal override string PlainText => "\n"; }

    [ContentProperty("Inlines")]
    public class Span : Inline
    {
        public Span() { Inlines = new InlineCollection(); }
        public InlineCollection Inlines { get; }
        internal override string PlainText => Inlines.PlainText;
    }

    /// <summary>
    /// Bold, Italic and Underline set nothing in this stub, so their FontWeight stays Normal and
    /// their FontStyle and TextDecorations stay unset. In Silverlight they give bold weight, italic
    /// style and an underline.
    /// </summary>
    public sealed class Bold : Span { }
    public sealed class Italic : Span { }
    public sealed class Underline : Span { }

    public sealed class Hyperlink : Span
    {
        public Hyperlink() { }
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public Brush MouseOverForeground { get; set; }
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            if (NavigateUri != null) Microsoft.Phone.Controls.PhoneApplicationFrame.Current?.Navigate(NavigateUri);
        }
    }

    [ContentProperty("Child")]
    public sealed class InlineUIContainer : Inline
    {
        public InlineUIContainer() { }
        public UIElement Child { get; set; }
        internal override string PlainText => "";
    }

    public abstract class Block : TextElement
    {
        public TextAlignment TextAlignment { get; set; }
        internal abstract string PlainText { get; }
    }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        public Paragraph() { Inlines = new InlineCollection(); }
        public InlineCollection Inlines { get; }
        internal override string PlainText => Inlines.PlainText;
    }

    public sealed class InlineCollection : Collection<Inline>
    {
        internal event Action Changed;
        internal InlineCollection() { }
        /// <summary>Adds the text as one Run.</summary>
        public void Add(string text) => Add(new Run { Text = text });
        protected override void InsertItem(int index, Inline item) { base.InsertItem(index, item); Changed?.Invoke(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(); }
        protected override void SetItem(int index, Inline item) { base.SetItem(index, item); Changed?.Invoke(); }
        internal string PlainText { get { var sb = new StringBuilder(); foreach (var i in this) sb.Append(i.PlainText); return sb.ToString(); } }
    }

    public sealed class BlockCollection : Collection<Block>
    {
        internal BlockCollection() { }
        internal string PlainText { get { var sb = new StringBuilder(); foreach (var b in this) { if (sb.Length > 0) sb.Append('\n'); sb.Append(b.PlainText); } return sb.ToString(); } }
    }

    public sealed class TextDecoration { }
    public sealed class TextDecorationCollection : Collection<TextDecoration> { }

    public static class TextDecorations
    {
        public static TextDecorationCollection Underline => new TextDecorationCollection { new TextDecoration() };
    }
}
