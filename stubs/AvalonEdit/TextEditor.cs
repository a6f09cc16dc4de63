// Stands in for ICSharpCode.AvalonEdit, the WPF text editor, which no registry serves here.
// Only the members that TapiocaWpf calls are here, and they do their work on a plain TextBox:
// the text, loading and saving, selection, the caret, scrolling and line numbers. The
// highlighting definition is kept but not drawn, since a TextBox has one colour.
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A text editor: a TextBox with a line number margin, both in one scroll viewer.
    /// </summary>
    public class TextEditor : ContentControl
    {
        private readonly TextBox textBox = new TextBox();
        private readonly TextBlock lineNumbers = new TextBlock();
        private readonly ScrollViewer scrollViewer = new ScrollViewer();

        public TextEditor()
        {
            textBox.AcceptsReturn = true;
            textBox.AcceptsTab = true;
            textBox.BorderThickness = new Thickness(0);
            textBox.IsInactiveSelectionHighlightEnabled = true;
            // The editor's menu, not the TextBox's own Cut/Copy/Paste, opens over the text.
            textBox.SetBinding(ContextMenuProperty, new Binding("ContextMenu") { Source = this });
            textBox.TextChanged += (sender, e) =>
            {
                UpdateLineNumbers();
                TextChanged?.Invoke(this, EventArgs.Empty);
            };
            lineNumbers.Margin = new Thickness(2, 1, 6, 0);
            lineNumbers.TextAlignment = TextAlignment.Right;
            lineNumbers.Visibility = Visibility.Collapsed;
            DockPanel.SetDock(lineNumbers, Dock.Left);

            DockPanel panel = new DockPanel();
            panel.Children.Add(lineNumbers);
            panel.Children.Add(textBox);
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollViewer.Content = panel;
            Content = scrollViewer;

            TextArea = new TextArea(new TextDocument(textBox));
        }

        public event EventHandler TextChanged;

        public TextArea TextArea { get; private set; }

        public TextDocument Document
        {
            get { return TextArea.Document; }
        }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        /// <summary>
        /// The caret: the end of the selection, where Select leaves it.
        /// </summary>
        public int CaretOffset
        {
            get { return textBox.SelectionStart + textBox.SelectionLength; }
            set { textBox.CaretIndex = value; }
        }

        public bool ShowLineNumbers
        {
            get { return lineNumbers.Visibility == Visibility.Visible; }
            set { lineNumbers.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void Load(string fileName)
        {
            Text = File.ReadAllText(fileName);
        }

        public void Save(string fileName)
        {
            File.WriteAllText(fileName, Text);
        }

        /// <summary>
        /// Selects length characters from start; the caret goes to the end of the selection.
        /// </summary>
        public void Select(int start, int length)
        {
            textBox.Select(start, length);
        }

        /// <summary>
        /// Scrolls the given line (1-based) and column into view.
        /// </summary>
        public void ScrollTo(int line, int column)
        {
            int offset = Document.GetLineStartOffset(line) + Math.Max(column - 1, 0);
            Rect rect = textBox.GetRectFromCharacterIndex(Math.Min(offset, Text.Length));
            textBox.BringIntoView(rect);
        }

        private void UpdateLineNumbers()
        {
            int count = Document.GetLineByOffset(Text.Length).LineNumber;
            StringBuilder numbers = new StringBuilder();
            for (int i = 1; i <= count; i++)
            {
                numbers.Append(i).Append('\n');
            }
            lineNumbers.Text = numbers.ToString().TrimEnd('\n');
        }
    }
}
