// Stands in for ICSharpCode.AvalonEdit's document model: the editor's text, held by its TextBox.
using System;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        private readonly TextBox textBox;

        internal TextDocument(TextBox textBox)
        {
            this.textBox = textBox;
        }

        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        /// <summary>
        /// The line (1-based) that holds the given offset: one more than the line breaks before it.
        /// </summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            string text = Text;
            int lineNumber = 1;
            // Only '\n' ends a line here, and offsets past the end are clamped; AvalonEdit also
            // breaks lines at a lone '\r' and throws for an out-of-range offset.
            for (int i = 0; i < offset && i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    lineNumber++;
                }
            }
            return new DocumentLine(lineNumber);
        }

        internal int GetLineStartOffset(int lineNumber)
        {
            string text = Text;
            int offset = 0;
            for (int line = 1; line < lineNumber; line++)
            {
                int next = text.IndexOf('\n', offset);
                if (next < 0)
                {
                    break;
                }
                offset = next + 1;
            }
            return offset;
        }

        public void Replace(int offset, int length, string text)
        {
            Text = Text.Remove(offset, length).Insert(offset, text);
        }
    }

    public class DocumentLine
    {
        internal DocumentLine(int lineNumber)
        {
            LineNumber = lineNumber;
        }

        public int LineNumber { get; private set; }
    }
}
