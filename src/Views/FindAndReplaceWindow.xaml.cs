/*
 * Finds and replaces text in the editor of the window that owns this one, using the search and
 * replace text boxes. Each handler reads the owner's textEditor, locates a match with
 * string.IndexOf on the full text, selects it and scrolls to its line. Find Next continues from
 * the caret, while Replace and Replace All always start from the beginning of the document.
 */
using System;
using System.Windows;
using ICSharpCode.AvalonEdit.Editing;
namespace TapiocaWpf.Views
{
    /// <summary>
    /// Interaction logic for FindAndReplaceWindow.xaml
    /// </summary>
    public partial class FindAndReplaceWindow : Window
    {
        public FindAndReplaceWindow()
        {
            this.InitializeComponent();
        }

        private void btnFindNext_Click(object sender, RoutedEventArgs e)
        {
            // Requires Owner to be set to a MainWindow before any button is clicked, or this cast
            // fails.
            MainWindow mainWindow =(MainWindow)this.Owner;
            ICSharpCode.AvalonEdit.TextEditor textEditor = mainWindow.textEditor;

            string findTxt = this.search.Text;

            string text = textEditor.Text;
            // Searches from the caret, which Select leaves at the end of the last match, so each
            // Find Next moves on. An empty search text yields the caret, which selects nothing.
            int num = text.IndexOf(findTxt, textEditor.CaretOffset);
            if (num < 0)
                return;

            var area = textEditor.TextArea;
            // ScrollTo takes a line number rather than an offset, so the match offset is converted
            // to its line first.
            int line = area.Document.GetLineByOffset(num).LineNumber;

            //勾选至查找文字
            textEditor.Select(num, findTxt.Length);
            // Column 1 scrolls to the start of the match's line, not to the match's column.
            textEditor.ScrollTo(line, 1);
        }

        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)this.Owner;
            ICSharpCode.AvalonEdit.TextEditor textEditor = mainWindow.textEditor;

            string findTxt = this.search.Text;

            string text = textEditor.Text;
            // Unlike Find Next, this ignores the caret and always takes the first match in the
            // document.
            int num = text.IndexOf(findTxt);
            // An empty search text matches at 0, so it would insert the replacement there.
            if (string.IsNullOrEmpty(findTxt) || num < 0)
                return;

            var area = textEditor.TextArea;
            int line = area.Document.GetLineByOffset(num).LineNumber;

            //勾选至查找文字
            textEditor.Select(num, findTxt.Length);
            textEditor.ScrollTo(line, 1);
            // For example, with text "abcabc", find "bc" and replace "X", num is 1 and the text
            // becomes "aXabc".
            textEditor.Document.Replace(num,search.Text.Length,replace.Text);
            
        }

        private void btnReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)this.Owner;
            ICSharpCode.AvalonEdit.TextEditor textEditor = mainWindow.textEditor;

            string findTxt = this.search.Text;
            string replaceTxt=replace.Text; 

            string text = textEditor.Text;
            int num = text.IndexOf(findTxt);
            if (string.IsNullOrEmpty(findTxt) || num < 0)
                return;

            var area = textEditor.TextArea;
            int line = area.Document.GetLineByOffset(num).LineNumber;

            //勾选至查找文字
            textEditor.Select(num, findTxt.Length);
            textEditor.ScrollTo(line, 1);

            // Every non-overlapping match is replaced, for example "aaa" with find "aa" and
            // replace "X" gives "Xa".
            text=text.Replace(findTxt,replaceTxt);
            // Assigning Document.Text swaps the whole editor content for the new string.
            textEditor.Document.Text=text;
        }
    }


}
